using System;
using SYROFEN.Common;
using SYROFEN.Components;
using SYROFEN.Visual;

namespace SYROFEN.Client
{
    /// <summary>
    /// The client's single instance: its link to the server, the scene, and the coordinator that
    /// joins the camera and A.R. components to the presenter.
    /// </summary>
    class Core : Coordinator
    {
        public enum emSTATE { emINIT, emPRESENTING }

        /// <summary>
        /// The size of PresentWindow and the frame rate asked of the camera.
        /// </summary>
        private const int SCREEN_WIDTH = 640;
        private const int SCREEN_HEIGHT = 480;
        private const int FRAME_RATE = 30;

        private static Core thisInstance = new Core();
        public static Core Instance
        {
            get { return thisInstance; }
        }

        private CamCom[] cameras = { new CamCom_Fake(), new CamCom_NyAR() };
        private CamCom camera;
        private ARCom arCom = new ARCom_ARTKP();

        public ClientData MyData { get; private set; }
        public SceneDef SceneData { get; set; }
        public emSTATE CurrentState { get; set; }
        public IPresenter Presenter { get; set; }

        private Core()
        {
            MyData = new ClientData();
            SceneData = new SceneDef();
            CurrentState = emSTATE.emINIT;
        }

        /// <summary>
        /// Chooses the camera component that lists this camera name. Returns false when none does.
        /// </summary>
        public bool SelectCamera(string name)
        {
            foreach (CamCom cam in cameras)
            {
                int index = Array.IndexOf(cam.GetCamNames(), name);
                if (index >= 0)
                {
                    cam.SetSelectedIndex(index);
                    camera = cam;
                    return true;
                }
            }
            return false;
        }

        public CamVideoInfo GetCamVideoInfo()
        {
            return camera.GetCamVideoInfo();
        }

        public SceneNode GetCollision(double[] matrix)
        {
            return Presenter.GetCollision(matrix);
        }

        public void DisplayMsg(string message)
        {
            Presenter.DisplayMsg(message);
        }

        /// <summary>
        /// Starts the chosen camera and the tracking of the scene's board and action markers, and
        /// hands their updates to the presenter.
        /// </summary>
        public void StartPresentation()
        {
            camera.Init(SCREEN_WIDTH, SCREEN_HEIGHT, FRAME_RATE);
            CamVideoInfo info = camera.GetCamVideoInfo();
            arCom.Init(info.Width, info.Height, SceneData.BoardPath, SceneData.ActionsPath, this, info);
            SubscribeCameraUpdateHandler(Presenter.OnCameraUpdate);
            SubscribeARUpdateHandler(Presenter.OnARUpdate);
            camera.StartCapture();
            CurrentState = emSTATE.emPRESENTING;
        }

        public override void SubscribeCameraUpdateHandler(CameraUpdateHandler handler)
        {
            camera.CameraUpdateEvent += handler;
        }

        public override void UnSubscribeCameraUpdateHandler(CameraUpdateHandler handler)
        {
            camera.CameraUpdateEvent -= handler;
        }

        public override void SubscribeARUpdateHandler(ARUpdateHandler handler)
        {
            arCom.ARUpdateEvent += handler;
        }

        public override void UnSubscribeARUpdateHandler(ARUpdateHandler handler)
        {
            arCom.ARUpdateEvent -= handler;
        }

        public override void AlignCamera(double[] matrix)
        {
            Presenter.AlignCamera(matrix);
        }
    }
}
