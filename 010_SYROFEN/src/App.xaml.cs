/*
 * Starts the client from five command-line arguments. It checks their count, turns on logging,
 * connects a TCP socket to the server, sets the user name and calls ReceiveData. It then loads the
 * scene file, chooses the camera and finally opens PresentWindow as the presenter. Each failure
 * goes through Fail and ends startup there.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Xml;
using SYROFEN.Client;
using SYROFEN.Visual;

namespace SYROFEN
{
    /// <summary>
    /// Starts the client: SYROFEN scene-file server-host server-port user-name camera-name
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length < 5)
            {
                Fail("Usage: SYROFEN <scene file> <server host> <server port> <user name> <camera name>");
                return;
            }
            Logger.Instance.DirectoryName = "Logs";
            Logger.Instance.IsActivated = true;

            Core core = Core.Instance;
            try
            {
                core.MyData.TCPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // A port that is not a number makes int.Parse throw here, so it is reported as a
                // server that can't be reached.
                core.MyData.TCPSocket.Connect(e.Args[1], int.Parse(e.Args[2]));
            }
            catch (Exception ex)
            {
                Fail("Cannot reach the server " + e.Args[1] + ":" + e.Args[2] + ". " + ex.Message);
                return;
            }
            core.MyData.Name = e.Args[3];
            // This runs only after the socket has connected and Name has been set.
            core.MyData.ReceiveData();

            try
            {
                using (XmlReader reader = XmlReader.Create(e.Args[0]))
                    core.SceneData.LoadScene(reader);
            }
            catch (Exception ex)
            {
                Fail("Cannot read the scene file " + e.Args[0] + ". " + ex.Message);
                return;
            }

            if (!core.SelectCamera(e.Args[4]))
            {
                Fail("No camera component lists the camera " + e.Args[4] + ".");
                return;
            }

            PresentWindow window = new PresentWindow();
            // Core passes its presenter calls to this window.
            core.Presenter = window;
            window.Show();
        }

        private void Fail(string message)
        {
            Logger.Instance.Log(message);
            MessageBox.Show(message, "SYROFEN", MessageBoxButton.OK, MessageBoxImage.Error);
            // Fail returns to its caller, so each caller returns right after calling it and no
            // later startup step runs.
            Shutdown();
        }
    }
}
