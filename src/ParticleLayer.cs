using UnityEngine;

public class ParticleLayer : MonoBehaviour
 {
    private ParticleSystem ps;

    public Transform MagnetPoint;

    // Start is called before the first frame update
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
      if(ps.particleCount == 0) return;
      if(MagnetPoint == null) return;


      ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[ps.particleCount + 1];
      int numParticlesAlive = ps.GetParticles(m_Particles);

      var pos3 =  new Vector3(MagnetPoint.position.x, MagnetPoint.position.y, 0f);

      // Change only the particles that are alive
      for (int i = 0; i < numParticlesAlive; i++)
      {

          // Progress t = 1 - remaining/start; with 2s lifetime and 0.5s left, t = 0.75, so
          // velocity moves 75% toward zero this frame.
          m_Particles[i].velocity = Vector3.Lerp(m_Particles[i].velocity, Vector3.zero, 1f-(m_Particles[i].remainingLifetime/m_Particles[i].startLifetime));
      	  m_Particles[i].position = Vector3.Lerp(m_Particles[i].position, pos3, Mathf.SmoothStep(0, 1, 1f-(m_Particles[i].remainingLifetime/m_Particles[i].startLifetime)));

          if((m_Particles[i].position-pos3).magnitude <= 15f)
          {
              // Zero lifetime makes the system remove the particle once it is within 15 units of
              // the target.
              m_Particles[i].remainingLifetime = 0f;
          }
      }


      ps.SetParticles(m_Particles, numParticlesAlive);

    }
}
