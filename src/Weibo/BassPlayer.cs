/*
 * Wraps the BASS audio library around a single stream handle. Init sets up the default output
 * device and loads format plugins. play(filePath) opens a local file or an http(s) URL into
 * streamHandle and starts it, and most other members query or control that same handle. Init must
 * succeed before any stream call, and free undoes Init. The volume property is the global BASS
 * stream volume, so it affects every stream, not only streamHandle.
 */
using System;
using Un4seen.Bass;
using System.Threading;
using Pellerio;
using System.Windows.Forms;

namespace Weibo
{
    public class BassPlayer
    {
        /// <summary>
        /// Handle of the one stream the player controls. It is zero until play(filePath) runs, and
        /// every channel method reads it.
        /// </summary>
        private int streamHandle;
        public string currentApp { get; set; }


        /// <summary>
        /// 初始化播放器
        /// </summary>
        /// <returns>返回是否初始化成功</returns>
        public bool Init()
        {
            BassNet.Registration("user@example.com", "YOUR_BASS_REGISTRATION_KEY");
            // -1 picks the system default device and 44100 is the output rate in Hz. On failure no
            // plugins are loaded and false is returned.
            if (!Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_CPSPEAKERS, IntPtr.Zero))
            {
                return false;
            }
            pluginLoad();
            return true;
        }

        private void pluginLoad()
        {
            // Return values are not checked, so Init still returns true when a plugin DLL fails to
            // load, and that format just won't open.
            Bass.BASS_PluginLoad("bassaac.dll");// AAC/MP4
            Bass.BASS_PluginLoad("bassape.dll");// APE
            Bass.BASS_PluginLoad("bassflac.dll");// FLAC
            Bass.BASS_PluginLoad("basshls.dll");// HLS
            Bass.BASS_PluginLoad("basswma.dll");// WMA
            Bass.BASS_PluginLoad("bassmidi.dll");// MIDI
            Bass.BASS_PluginLoad("bassenc.dll");// ENCODE
        }

        /// <summary>
        /// 获取系统设备信息
        /// </summary>
        /// <param name="index">获取哪个设备</param>
        /// <returns>设备信息</returns>
        public BASS_DEVICEINFO getDeviceInfo(int index)
        {
            return Bass.BASS_GetDeviceInfo(index);
        }

        /// <summary>
        /// 获取系统所有设备信息
        /// </summary>
        /// <returns></returns>
        public BASS_DEVICEINFO[] getDeviceInfos()
        {
            return Bass.BASS_GetDeviceInfos();
        }

        /// <summary>
        /// 设置输出设备
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool setDevice(int index)
        {
            // Moves only the current stream, not the whole library, to the device with this index.
            return Bass.BASS_ChannelSetDevice(streamHandle, index);
        }

        public int getDevice()
        {
            return Bass.BASS_ChannelGetDevice(streamHandle);
        }

        /// <summary>
        /// 获取当前播放音频文件长度
        /// </summary>
        /// <returns></returns>
        public double getChannelLength()
        {
            // Reads the stream length in bytes and converts it to seconds.
            return Bass.BASS_ChannelBytes2Seconds(streamHandle, Bass.BASS_ChannelGetLength(streamHandle));
        }

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="replay"></param>
        /// <returns></returns>
        public bool play(bool replay = false)
        {
            // A stream that is already playing returns false instead of restarting. Otherwise a
            // paused stream resumes, or with replay true it starts from the beginning.
            if (Bass.BASS_ChannelIsActive(streamHandle) == BASSActive.BASS_ACTIVE_PLAYING)
            {
                return false;
            }
            return Bass.BASS_ChannelPlay(streamHandle, replay);
        }

        public bool play(string filePath, bool stop = true)
        {
            // With stop false the earlier stream is neither stopped nor freed, and its handle is
            // overwritten below.
            if (stop)
            {
                Bass.BASS_ChannelStop(streamHandle);
                Bass.BASS_StreamFree(streamHandle);
            }
            // A path starting with "http", which also matches https, is opened as a network
            // stream; anything else opens as a local file with float samples. A path shorter than
            // four characters throws from Substring and returns false here.
            try
            {
                //流地址
                if (filePath.Substring(0, 4) == "http")
                {
                    // 从流文件
                    streamHandle = Bass.BASS_StreamCreateURL(filePath, 0, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
                }
                else
                {
                    //从本地文件
                    streamHandle = Bass.BASS_StreamCreateFile(filePath, 0L, 0L, BASSFlag.BASS_SAMPLE_FLOAT);
                }
            }
            catch (Exception)
            {
                return false;
            }


            // If stream creation failed, BASS leaves streamHandle at zero and play() then returns
            // false.
            return play();
        }
        /// <summary>
        /// 停止
        /// </summary>
        /// <returns></returns>
        public bool stop()
        {
            // Stops and frees the stream. streamHandle keeps the freed value, so a new
            // play(filePath) is needed before anything plays again.
            bool res = Bass.BASS_ChannelStop(streamHandle);
            Bass.BASS_StreamFree(streamHandle);//释放资源
            return res;
        }
        /// <summary>
        /// 设置与获取当前音量
        /// </summary>
        public int volume
        {
            get
            {
                // BASS keeps this setting in the range 0 to 10000, and dividing by 100 gives the 0
                // to 100 scale; for example 3700 reads as 37.
                return Bass.BASS_GetConfig(BASSConfig.BASS_CONFIG_GVOL_STREAM) / 100;
            }
            set
            {
                // Input is clamped to 0..100 and stored times 100; for example 150 becomes 100 and
                // is written as 10000. A ding plays whenever the result lands on either limit.
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > 100)
                {
                    value = 100;
                }
                Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_GVOL_STREAM, value * 100);
                if (value <= 0 || value >= 100)
                {
                    MSSound.ding();
                }
            }
        }

        /// <summary>
        /// 设置与获取当前播放所在时间
        /// </summary>
        public double position
        {
            get
            {
                return Bass.BASS_ChannelBytes2Seconds(streamHandle, Bass.BASS_ChannelGetPosition(streamHandle));
            }
            set
            {
                // Maximum in seconds, truncated to whole seconds by the cast. A 183.7 s track
                // gives 183, so asking for 200 seeks to 183.
                long len = (long)Bass.BASS_ChannelBytes2Seconds(streamHandle, Bass.BASS_ChannelGetLength(streamHandle));//最大值
                if (value > len)
                {
                    value = len;
                }
                if (value < 0)
                {
                    value = 0;
                }
                Bass.BASS_ChannelSetPosition(streamHandle, Bass.BASS_ChannelSeconds2Bytes(streamHandle, value));
            }
        }

        /// <summary>
        /// 暂停
        /// </summary>
        /// <returns></returns>
        public bool pause()
        {
            bool res = false;
            // Works as a toggle: a paused stream resumes through play(), and anything else is
            // paused. BASS refuses to pause a stream that is not playing, which returns false.
            if (Bass.BASS_ChannelIsActive(streamHandle) == BASSActive.BASS_ACTIVE_PAUSED)
            {
                res = play();
            }
            else
            {
                res = Bass.BASS_ChannelPause(streamHandle);
            }
            return res;
        }

        /// <summary>
        /// 获取是否在播放
        /// </summary>
        /// <returns></returns>
        public BASSActive getPlayState()
        {
            return Bass.BASS_ChannelIsActive(streamHandle);
        }

        /// <summary>
        /// 释放播放器
        /// </summary>
        public void free()
        {
            // Releases the stream, then the output device and the library. Init has to run again
            // before the player is usable.
            Bass.BASS_ChannelStop(streamHandle);
            Bass.BASS_StreamFree(streamHandle);
            Bass.BASS_Stop();
            Bass.BASS_Free();
        }

        /// <summary>
        /// Steps the volume by 5 with a 15 ms sleep per step, blocking the calling thread, and
        /// returns the volume read before the fade. Going down from 23 it sets 23, 18, 13, 8 and
        /// stops; going up it sets 5, 10, 15, 20. It never reaches 0, and only a starting volume of
        /// 100 lands on a limit and dings.
        /// </summary>
        int gradient(bool dsc = true)
        {
            int vol = volume;
            if (dsc)
            {
                for (int i = vol; i >= 5; i = i - 5)
                {
                    volume = i;
                    Thread.Sleep(15);
                }
            }
            else
            {
                for (int i = 5; i <= vol; i = i + 5)
                {
                    volume = i;
                    Thread.Sleep(15);
                }
            }
            return vol;
        }


        public void testMethod()
        {
            // Shows the first ID3v1 tag as message text and the second as the caption. If there
            // are fewer than two tags, nothing is shown.
            string[] tags = Bass.BASS_ChannelGetTagsID3V1(streamHandle);
            if (tags == null || tags.Length < 2)
            {
                return;
            }
            MessageBox.Show(tags[0], tags[1]);
        }
    }
}
