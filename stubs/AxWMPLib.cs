// Stand-in for the Windows Media Player ActiveX control (AxWMPLib, WMPLib), which does not exist
// outside Windows. Only the members PlayerForm calls. It shows nothing: setting URL reads that
// media (a URL or a file) to its end on a worker thread, reporting playing meanwhile and stopped
// afterwards, as the real control does when a clip ends.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace WMPLib
{
    /// <summary>
    /// This stub has only three of the real enum's states; the real WMPPlayState also defines
    /// paused, buffering, ready and others.
    /// </summary>
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPlaying = 3
    }

    public interface IWMPControls
    {
        void stop();
    }
}

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        private class PlayerControls : WMPLib.IWMPControls
        {
            public AxWindowsMediaPlayer player;

            public void stop()
            {
                player.stopReading(WMPLib.WMPPlayState.wmppsStopped);
            }
        }

        private string url = "";
        private volatile WMPLib.WMPPlayState state = WMPLib.WMPPlayState.wmppsUndefined;
        private WebRequest request;
        private int reading;

        public AxWindowsMediaPlayer()
        {
            Ctlcontrols = new PlayerControls { player = this };
        }

        public AxHost.State OcxState { get; set; }

        /// <summary>
        /// In this stub, fullScreen only stores the value; the real control switches its video to
        /// full screen.
        /// </summary>
        public bool fullScreen { get; set; }

        public WMPLib.IWMPControls Ctlcontrols { get; private set; }

        public WMPLib.WMPPlayState playState
        {
            get { return state; }
        }

        public string URL
        {
            get { return url; }
            set
            {
                stopReading(WMPLib.WMPPlayState.wmppsUndefined);
                url = value ?? "";
                if (url == "")
                {
                    return;
                }
                int current = reading;
                state = WMPLib.WMPPlayState.wmppsPlaying;
                string media = url;
                new Thread(() => read(media, current)) { IsBackground = true }.Start();
            }
        }

        public void close()
        {
            stopReading(WMPLib.WMPPlayState.wmppsUndefined);
            url = "";
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        private void stopReading(WMPLib.WMPPlayState newState)
        {
            Interlocked.Increment(ref reading);
            WebRequest running = request;
            if (running != null)
            {
                running.Abort();
            }
            state = newState;
        }

        private void read(string media, int current)
        {
            try
            {
                Stream stream;
                if (File.Exists(media))
                {
                    stream = File.OpenRead(media);
                }
                else
                {
                    request = WebRequest.Create(media);
                    stream = request.GetResponse().GetResponseStream();
                }
                using (stream)
                {
                    byte[] buffer = new byte[8192];
                    while (current == reading && stream.Read(buffer, 0, buffer.Length) > 0)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            if (current == reading)
            {
                state = WMPLib.WMPPlayState.wmppsStopped;
            }
        }
    }
}
