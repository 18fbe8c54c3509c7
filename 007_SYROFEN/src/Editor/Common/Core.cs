using System;
using System.Windows;
using System.Xml;
using SYROFEN.Common;
using SYROFEN.Editor.Visual;

namespace SYROFEN.Editor.Common
{
    /// <summary>
    /// The editor's single instance: the scene being edited, and the windows that edit it.
    /// </summary>
    class Core
    {
        private static Core m_instance = new Core();
        public static Core Instance
        {
            get { return m_instance; }
        }

        private SceneDef m_sceneData;
        public SceneDef SceneData
        {
            get { return this.m_sceneData; }
            set { this.m_sceneData = value; }
        }

        private string m_scenePath;
        public string ScenePath
        {
            get { return this.m_scenePath; }
            set { this.m_scenePath = value; }
        }

        /// <summary>
        /// The main window, which App.xaml opens.
        /// </summary>
        public PreviewWindow PreviewWindowObject
        {
            get { return (PreviewWindow)Application.Current.MainWindow; }
        }

        /// <summary>
        /// Reads the scene file at ScenePath and rebuilds the preview from it.
        /// </summary>
        public void LoadScene()
        {
            SceneDef scene = new SceneDef();
            using (XmlReader reader = XmlReader.Create(this.ScenePath))
                scene.LoadScene(reader);
            this.SceneData = scene;
            this.PreviewWindowObject.ReloadScene();
        }

        public void ShowSceneNodesWindow()
        {
            this.ShowOverPreview(new SceneNodeWindow());
        }

        public void ShowAnimationWindow()
        {
            this.ShowOverPreview(new AnimationWindow());
        }

        public void ShowSceneSettingsWindow()
        {
            this.ShowOverPreview(new SceneSettingsWindow());
        }

        private void ShowOverPreview(Window window)
        {
            window.Owner = this.PreviewWindowObject;
            window.ShowDialog();
        }

        public void Close()
        {
            Application.Current.Shutdown();
        }
    }
}
