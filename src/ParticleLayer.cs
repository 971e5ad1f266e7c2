/*
 * Each frame, drags live particles toward the magnet point's x and y at z zero, damping their
 * velocity as their lifetime runs out, and ends any within 15 units. Start caches the
 * ParticleSystem from this same object.
 */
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


      ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount + 1];
      int numParticlesAlive = ps.GetParticles(particles);

      var magnetPosition =  new Vector3(MagnetPoint.position.x, MagnetPoint.position.y, 0f);

      // Change only the particles that are alive
      for (int i = 0; i < numParticlesAlive; i++)
      {

          // The fraction of life used drives both lerps; with 1 of 2 seconds left it is 0.5, which
          // halves the velocity toward zero.
          particles[i].velocity = Vector3.Lerp(particles[i].velocity, Vector3.zero, 1f-(particles[i].remainingLifetime/particles[i].startLifetime));
      	  particles[i].position = Vector3.Lerp(particles[i].position, magnetPosition, Mathf.SmoothStep(0, 1, 1f-(particles[i].remainingLifetime/particles[i].startLifetime)));

          if((particles[i].position-magnetPosition).magnitude <= 15f)
          {
              // A zero remaining lifetime makes the system drop the particle.
              particles[i].remainingLifetime = 0f;
          }
      }


      ps.SetParticles(particles, numParticlesAlive);

    }
}
