// A stand-in for the Unity engine's UI text: it holds the text and whether it is shown.
namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
	}
}
