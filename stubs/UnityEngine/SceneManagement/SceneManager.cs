// Stand-in for UnityEngine.SceneManagement: scenes hold what the host's Engine.SceneBuilders put in them (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly int buildIndex;

        internal SceneData(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name { get { return data == null ? null : data.name; } }
        public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
            {
                if ((object)go.transform.parent == null && go.sceneData == data) roots.Add(go);
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount
        {
            get
            {
                return Engine.ActiveSceneData == null ? 0 : Engine.loadedScenes.Count;
            }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.ActiveSceneData);
        }

        /// <summary>
        /// With no active scene, any index gives an invalid Scene (null name, build index -1),
        /// whereas Unity throws an ArgumentException for an index out of range.
        /// </summary>
        public static Scene GetSceneAt(int index)
        {
            return Engine.ActiveSceneData == null ? new Scene() : new Scene(Engine.loadedScenes[index]);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.RequestLoad(sceneName, -1, mode, false);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.RequestLoad(null, sceneBuildIndex, mode, false);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return Engine.RequestLoad(sceneName, -1, mode, true);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return Engine.RequestLoad(null, sceneBuildIndex, mode, true);
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Action<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null) return;
            // Each handler runs separately, and a throw is only logged; Unity raises the event as
            // one delegate call, so a throwing handler stops the handlers after it.
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    ((Action<Scene, LoadSceneMode>)d)(scene, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ClearHandlers()
        {
            sceneLoaded = null;
        }
    }
}
