// Part of the AVPro Video stand-in: reads an MP4/QuickTime file's header boxes, the movie duration
// from moov/mvhd (version 0 or 1) and the frame rate from the video track (mdhd timescale and
// duration, stts sample count).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>
    /// Read opens the file, and FindTopLevelBox walks its top-level boxes by their big-endian sizes
    /// (1 means a 64-bit size follows, 0 means to the end of the file) until it loads the moov body
    /// into memory; Boxes then walks nested boxes inside that array and quietly stops at a bad or
    /// overrunning size. While frameRate is still 0, each trak is tried, and a video one gives stts
    /// samples times timescale over mdhd duration, so 300 samples at timescale 30000 over 300000
    /// units gives 30 fps. A missing moov or mvhd throws, which OpenVideoFromFile logs and reports
    /// as false.
    /// </summary>
    internal class Mp4Header
    {
        public float durationMs;
        public float frameRate;

        public static Mp4Header Read(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                byte[] moov = FindTopLevelBox(stream, "moov");
                if (moov == null)
                {
                    throw new InvalidDataException("no moov box");
                }
                var header = new Mp4Header();
                bool hasMvhd = false;
                foreach (var (type, start, end) in Boxes(moov, 0, moov.Length))
                {
                    if (type == "mvhd")
                    {
                        var (timescale, duration) = ReadTimes(moov, start);
                        header.durationMs = timescale == 0 ? 0f : (float) (duration * 1000.0 / timescale);
                        hasMvhd = true;
                    }
                    else if (type == "trak" && header.frameRate == 0f)
                    {
                        header.frameRate = VideoFrameRate(moov, start, end);
                    }
                }
                if (!hasMvhd)
                {
                    throw new InvalidDataException("no mvhd box");
                }
                return header;
            }
        }

        private static byte[] FindTopLevelBox(Stream stream, string wanted)
        {
            var head = new byte[16];
            long position = 0;
            while (position + 8 <= stream.Length)
            {
                stream.Position = position;
                ReadFully(stream, head, 8);
                long size = ReadUInt32(head, 0);
                string type = Encoding.ASCII.GetString(head, 4, 4);
                int headerSize = 8;
                if (size == 1)
                {
                    ReadFully(stream, head, 8);
                    size = (long) ReadUInt64(head, 0);
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = stream.Length - position;
                }
                if (size < headerSize)
                {
                    throw new InvalidDataException("bad box size");
                }
                if (type == wanted)
                {
                    var body = new byte[size - headerSize];
                    stream.Position = position + headerSize;
                    ReadFully(stream, body, body.Length);
                    return body;
                }
                position += size;
            }
            return null;
        }

        // The boxes laid one after another in data[from..to): type, body start, body end.
        private static IEnumerable<(string, int, int)> Boxes(byte[] data, int from, int to)
        {
            int position = from;
            while (position + 8 <= to)
            {
                long size = ReadUInt32(data, position);
                string type = Encoding.ASCII.GetString(data, position + 4, 4);
                int headerSize = 8;
                if (size == 1)
                {
                    size = (long) ReadUInt64(data, position + 8);
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = to - position;
                }
                if (size < headerSize || position + size > to)
                {
                    yield break;
                }
                yield return (type, position + headerSize, position + (int) size);
                position += (int) size;
            }
        }

        // The timescale and duration of an mvhd or mdhd body.
        private static (uint, ulong) ReadTimes(byte[] data, int start)
        {
            if (data[start] == 1)
            {
                return (ReadUInt32(data, start + 20), ReadUInt64(data, start + 24));
            }
            return (ReadUInt32(data, start + 12), ReadUInt32(data, start + 16));
        }

        // Frames per second of a trak whose handler is 'vide', else 0.
        private static float VideoFrameRate(byte[] data, int start, int end)
        {
            foreach (var (type, mdiaStart, mdiaEnd) in Boxes(data, start, end))
            {
                if (type != "mdia")
                {
                    continue;
                }
                bool video = false;
                uint timescale = 0;
                ulong duration = 0;
                long samples = 0;
                foreach (var (child, childStart, childEnd) in Boxes(data, mdiaStart, mdiaEnd))
                {
                    if (child == "hdlr")
                    {
                        video = Encoding.ASCII.GetString(data, childStart + 8, 4) == "vide";
                    }
                    else if (child == "mdhd")
                    {
                        (timescale, duration) = ReadTimes(data, childStart);
                    }
                    else if (child == "minf")
                    {
                        samples = SampleCount(data, childStart, childEnd);
                    }
                }
                if (video && duration > 0)
                {
                    return (float) (samples * (double) timescale / duration);
                }
            }
            return 0f;
        }

        // The number of samples in minf/stbl/stts.
        private static long SampleCount(byte[] data, int start, int end)
        {
            foreach (var (type, stblStart, stblEnd) in Boxes(data, start, end))
            {
                if (type != "stbl")
                {
                    continue;
                }
                foreach (var (child, childStart, _) in Boxes(data, stblStart, stblEnd))
                {
                    if (child == "stts")
                    {
                        long count = 0;
                        uint entries = ReadUInt32(data, childStart + 4);
                        for (int i = 0; i < entries; i++)
                        {
                            count += ReadUInt32(data, childStart + 8 + i * 8);
                        }
                        return count;
                    }
                }
            }
            return 0;
        }

        private static void ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
        }

        private static uint ReadUInt32(byte[] data, int offset) =>
            (uint) (data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);

        private static ulong ReadUInt64(byte[] data, int offset) =>
            (ulong) ReadUInt32(data, offset) << 32 | ReadUInt32(data, offset + 4);
    }
}
