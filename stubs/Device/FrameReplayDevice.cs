// Stand-in for the IC on its USB link (a device, not rebuilt here): it replays the frames of a
// text file, one frame a line of hex bytes such as "05 00 10 27 20 4E 01", at a steady pace on its
// own thread, and tells when the file has ended.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Device
{
    public class FrameReplayDevice
    {
        private const int FrameInterval = 100;
        private readonly string framesPath;

        public event Action<List<byte>> FrameReceived;
        public event Action StreamEnded;

        public FrameReplayDevice(string framesPath)
        {
            this.framesPath = framesPath;
        }

        public void Start()
        {
            new Thread(Replay) { IsBackground = true }.Start();
        }

        private void Replay()
        {
            foreach (string line in File.ReadLines(framesPath).Where(line => line.Trim() != ""))
            {
                FrameReceived?.Invoke(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(hex => byte.Parse(hex, NumberStyles.HexNumber)).ToList());
                Thread.Sleep(FrameInterval);
            }
            StreamEnded?.Invoke();
        }
    }
}
