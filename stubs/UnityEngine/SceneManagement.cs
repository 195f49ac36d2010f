// Stand-in for UnityEngine.SceneManagement: scenes are the builders the host registers by name (EngineHost.RegisterScene).
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		string m_name;

		internal Scene(string name)
		{
			m_name = name;
		}

		public string name
		{
			get { return m_name ?? ""; }
		}
	}

	public class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return new Scene(EngineHost.s_activeScene);
		}

		// Loads at the end of the frame: the scene's objects (but those kept with DontDestroyOnLoad) are destroyed, then the builder runs.
		public static void LoadScene(string sceneName)
		{
			EngineHost.RequestSceneLoad(sceneName);
		}
	}
}
