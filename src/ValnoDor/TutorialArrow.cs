using UnityEngine;

namespace ValnoDor
{
	/// <summary>
	/// A pointer arrow of the walkthroughs. Tutorial shows and hides its object.
	/// </summary>
	public class TutorialArrow : MonoBehaviour
	{
	}
}
