// Stand-in for the Un4seen BASS audio library and its sound device, which this machine does not
// have. Only the members BassPlayer calls. No sound is made: a stream is a record per handle
// (length, position, device, state) for a file that exists or a URL, and a playing stream's
// position follows the clock until its end. The registration keeps the key and grants nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace Un4seen.Bass
{
    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED = 0,
        BASS_ACTIVE_PLAYING = 1,
        BASS_ACTIVE_STALLED = 2,
        BASS_ACTIVE_PAUSED = 3
    }

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0,
        BASS_DEVICE_CPSPEAKERS = 0x400
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_SAMPLE_FLOAT = 0x100
    }

    public enum BASSConfig
    {
        BASS_CONFIG_GVOL_STREAM = 5
    }

    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public class BASS_DEVICEINFO
    {
        public string name;
        public string driver;
    }

    public static class BassNet
    {
        private static string email;
        private static string key;

        public static void Registration(string email, string registrationKey)
        {
            BassNet.email = email;
            key = registrationKey;
        }
    }

    public static class Bass
    {
        private class Stream
        {
            public long length;
            public long bytesPerSecond;
            public long position;
            public DateTime playedAt;
            public BASSActive state;
            public int device;
        }

        private static readonly BASS_DEVICEINFO[] devices =
        {
            new BASS_DEVICEINFO { name = "No sound", driver = "" },
            new BASS_DEVICEINFO { name = "Default", driver = "stand-in" }
        };
        private static readonly Dictionary<int, Stream> streams = new Dictionary<int, Stream>();
        private static bool initialized;
        private static int nextHandle = 1;
        private static int streamVolume = 10000;

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            if (initialized || device < -1 || device >= devices.Length)
            {
                return false;
            }
            initialized = true;
            return true;
        }

        public static bool BASS_Stop()
        {
            if (!initialized)
            {
                return false;
            }
            List<int> handles;
            lock (streams)
            {
                handles = new List<int>(streams.Keys);
            }
            foreach (int handle in handles)
            {
                BASS_ChannelPause(handle);
            }
            return true;
        }

        public static bool BASS_Free()
        {
            if (!initialized)
            {
                return false;
            }
            lock (streams)
            {
                streams.Clear();
            }
            initialized = false;
            return true;
        }

        public static int BASS_PluginLoad(string file)
        {
            // Always 0 in this stub, the failure result, where the real BASS_PluginLoad loads the
            // add-on and returns its nonzero handle.
            return 0;
        }

        public static BASS_DEVICEINFO BASS_GetDeviceInfo(int device)
        {
            return device >= 0 && device < devices.Length ? devices[device] : null;
        }

        public static BASS_DEVICEINFO[] BASS_GetDeviceInfos()
        {
            return (BASS_DEVICEINFO[])devices.Clone();
        }

        public static int BASS_GetConfig(BASSConfig option)
        {
            // The option is ignored, so every option reads back the one stored stream volume,
            // whereas the real call returns the setting asked for.
            return streamVolume;
        }

        public static bool BASS_SetConfig(BASSConfig option, int newValue)
        {
            // The option is ignored here too: any option stores into the stream volume and only 0
            // to 10000 passes, while the real call sets the named option.
            if (newValue < 0 || newValue > 10000)
            {
                return false;
            }
            streamVolume = newValue;
            return true;
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!initialized || !File.Exists(file))
            {
                return 0;
            }
            // Offset, length and flags are ignored, so BASS_SAMPLE_FLOAT does not double the byte
            // counts as it does in the real library.
            Stream stream = new Stream { bytesPerSecond = 176400, length = new FileInfo(file).Length };
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                // A WAV file gives its own byte rate and data size.
                if (stream.length >= 44 && new string(reader.ReadChars(4)) == "RIFF")
                {
                    reader.BaseStream.Position = 28;
                    stream.bytesPerSecond = Math.Max(1, reader.ReadInt32());
                    reader.BaseStream.Position = 40;
                    stream.length = Math.Min(reader.ReadInt32(), stream.length - 44);
                }
            }
            return add(stream);
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            if (!initialized || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return 0;
            }
            // Nothing is fetched and the download callback is never called; the stream has length
            // 0, so its position never moves.
            return add(new Stream { bytesPerSecond = 176400 });
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (streams)
            {
                return streams.Remove(handle);
            }
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            Stream stream = get(handle);
            if (stream == null)
            {
                return false;
            }
            if (restart)
            {
                stream.position = 0;
            }
            stream.state = BASSActive.BASS_ACTIVE_PLAYING;
            stream.playedAt = DateTime.Now;
            return true;
        }

        public static bool BASS_ChannelPause(int handle)
        {
            Stream stream = get(handle);
            if (stream == null || stream.state != BASSActive.BASS_ACTIVE_PLAYING)
            {
                return false;
            }
            stream.state = BASSActive.BASS_ACTIVE_PAUSED;
            return true;
        }

        public static bool BASS_ChannelStop(int handle)
        {
            Stream stream = get(handle);
            if (stream == null)
            {
                return false;
            }
            stream.state = BASSActive.BASS_ACTIVE_STOPPED;
            return true;
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            Stream stream = get(handle);
            return stream == null ? BASSActive.BASS_ACTIVE_STOPPED : stream.state;
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            Stream stream = get(handle);
            return stream == null ? -1 : stream.length;
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            Stream stream = get(handle);
            return stream == null ? -1 : stream.position;
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            Stream stream = get(handle);
            if (stream == null || pos < 0 || pos > stream.length)
            {
                return false;
            }
            stream.position = pos;
            stream.playedAt = DateTime.Now;
            return true;
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            Stream stream = get(handle);
            return stream == null || pos < 0 ? -1 : (double)pos / stream.bytesPerSecond;
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            Stream stream = get(handle);
            return stream == null || pos < 0 ? -1 : (long)(pos * stream.bytesPerSecond);
        }

        public static bool BASS_ChannelSetDevice(int handle, int device)
        {
            Stream stream = get(handle);
            if (stream == null || device < 0 || device >= devices.Length)
            {
                return false;
            }
            stream.device = device;
            return true;
        }

        public static int BASS_ChannelGetDevice(int handle)
        {
            Stream stream = get(handle);
            return stream == null ? -1 : stream.device;
        }

        public static string[] BASS_ChannelGetTagsID3V1(int handle)
        {
            // Always null here; the real call gives the ID3v1 fields of a tagged stream.
            return null;
        }

        private static int add(Stream stream)
        {
            stream.device = 1;
            lock (streams)
            {
                streams[nextHandle] = stream;
                return nextHandle++;
            }
        }

        /// <summary>
        /// The stream of a handle, its position brought up to the clock while it plays.
        /// </summary>
        private static Stream get(int handle)
        {
            Stream stream;
            lock (streams)
            {
                if (!streams.TryGetValue(handle, out stream))
                {
                    return null;
                }
            }
            if (stream.state == BASSActive.BASS_ACTIVE_PLAYING && stream.length > 0)
            {
                DateTime now = DateTime.Now;
                stream.position += (long)((now - stream.playedAt).TotalSeconds * stream.bytesPerSecond);
                stream.playedAt = now;
                if (stream.position >= stream.length)
                {
                    stream.position = stream.length;
                    stream.state = BASSActive.BASS_ACTIVE_STOPPED;
                }
            }
            return stream;
        }
    }
}
