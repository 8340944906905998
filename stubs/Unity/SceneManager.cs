// Stand-in for UnityEngine.SceneManagement: a load replaces the scene, at the end of the frame, with the one
// that the host registered under that name.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode) {
			EngineHost.PendingScene = sceneName;
		}
	}
}
