// Stand-in for the device that UpdateGM flashes, on the far end of the serial link (a pty).
// It speaks the device's loader protocol: frames [170, address, address, counter, L, command,
// data, CRC-8].
// Application mode (valid firmware) or loader mode (none, or after an erase).
// Usage: mono Device.exe <pty path> [loader]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Device
{
    static class Program
    {
        const byte byAddressPC = 50;
        const byte byAddressDevice = 253;

        // Its own firmware: type, version, revision, board version, board revision, then code.
        // The loader reports the type and board of the firmware it was made with.
        static byte[] m_Firmware = { 1, 1, 5, 1, 0, 0x55, 0xAA };
        static byte[] m_Loader = { 1, 0, 0, 1, 0 };
        static bool m_bApplication = true;
        static List<byte> m_Image = new List<byte>();
        static FileStream m_Out;
        static byte m_byCounter;

        static void Main(string[] args)
        {
            if (args.Length > 1 && args[1] == "loader")
            {
                m_Firmware = new byte[0];
                m_bApplication = false;
            }
            FileStream In = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_Out = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Console.WriteLine("Device on " + args[0] + (m_bApplication ? ", application mode" : ", loader mode"));

            BlockingCollection<byte[]> Frames = new BlockingCollection<byte[]>();
            Thread Reader = new Thread(() => ReadFrames(In, Frames));
            Reader.IsBackground = true;
            Reader.Start();

            bool bHeard = false;
            DateTime LastFrame = DateTime.Now;
            DateTime? OkDue = null;
            while (true)
            {
                byte[] Frame;
                if (Frames.TryTake(out Frame, 20))
                {
                    bHeard = true;
                    m_byCounter = Frame[3]; // the counter is echoed
                    LastFrame = DateTime.Now;
                    if (Frame[5] == 4)
                        OkDue = DateTime.Now.AddMilliseconds(250); // an ok frame is answered after 0.25 s
                    else
                        OkDue = Handle(Frame) ? OkDue : null;
                }
                if (OkDue.HasValue && DateTime.Now >= OkDue.Value)
                {
                    Send(4, new byte[0]);
                    OkDue = null;
                }
                // in application mode it drives its bus: an ok frame after 0.5 s of silence
                if (m_bApplication && bHeard && DateTime.Now - LastFrame >= TimeSpan.FromMilliseconds(500))
                {
                    Send(4, new byte[0]);
                    LastFrame = DateTime.Now;
                }
            }
        }

        // Handles a command; false when the device changed mode (a pending ok answer is dropped)
        static bool Handle(byte[] Frame)
        {
            switch (Frame[5])
            {
                case 0: // find
                    Send(0, new byte[0]);
                    return true;
                case 1: // info
                    byte[] Info = new byte[7];
                    Array.Copy(m_bApplication ? m_Firmware : m_Loader, Info, 5);
                    Info[6] = (byte)(m_bApplication ? 1 : 0);
                    Send(1, Info);
                    return true;
                case 2: // erase: answer, then the loader
                    Send(2, new byte[0]);
                    m_Firmware = new byte[0];
                    m_Image.Clear();
                    m_bApplication = false;
                    Console.WriteLine("Firmware erased, loader mode");
                    return false;
                case 3: // reset: no answer; the received image becomes the firmware
                    if (m_Image.Count > 0)
                        m_Firmware = m_Image.ToArray();
                    m_Image.Clear();
                    m_bApplication = m_Firmware.Length >= 5;
                    Console.WriteLine("Reset, " + (m_bApplication ? "application mode, firmware " + m_Firmware[1] + "." +
                        m_Firmware[2].ToString("D2") + " of " + m_Firmware.Length + " bytes" : "loader mode"));
                    return false;
                case 251: // data
                    Console.WriteLine("Data: " + (Frame.Length - 7) + " bytes");
                    for (int i = 6; i < Frame.Length - 1; i++)
                        m_Image.Add(Frame[i]);
                    Send(251, new byte[0]);
                    return true;
            }
            return true;
        }

        static void Send(byte byCommand, byte[] Data)
        {
            byte[] Frame = new byte[Data.Length + 7];
            Frame[0] = 170;
            Frame[1] = byAddressPC;
            Frame[2] = byAddressDevice;
            Frame[3] = m_byCounter;
            Frame[4] = (byte)(Data.Length + 1);
            Frame[5] = byCommand;
            Data.CopyTo(Frame, 6);
            Frame[Frame.Length - 1] = Crc(Frame);
            m_Out.Write(Frame, 0, Frame.Length);
            m_Out.Flush();
        }

        // CRC-8, polynomial 0x31, initial 0, MSB first, over every byte but the last
        static byte Crc(byte[] Frame)
        {
            byte byCrc = 0;
            for (int i = 0; i < Frame.Length - 1; i++)
            {
                byCrc ^= Frame[i];
                for (int j = 0; j < 8; j++)
                    byCrc = (byte)((byCrc & 0x80) != 0 ? (byCrc << 1) ^ 0x31 : byCrc << 1);
            }
            return byCrc;
        }

        // Cuts the byte stream into good frames addressed to the device (253 in byte 1 or 2)
        static void ReadFrames(FileStream In, BlockingCollection<byte[]> Frames)
        {
            List<byte> Buf = new List<byte>();
            byte[] Chunk = new byte[256];
            while (true)
            {
                int n = In.Read(Chunk, 0, Chunk.Length);
                if (n <= 0)
                    return;
                for (int i = 0; i < n; i++)
                    Buf.Add(Chunk[i]);
                while (Buf.Count >= 6)
                {
                    if (Buf[0] != 170)
                    {
                        Buf.RemoveAt(0);
                        continue;
                    }
                    int nLen = Buf[4] + 6;
                    if (Buf.Count < nLen)
                        break;
                    byte[] Frame = Buf.GetRange(0, nLen).ToArray();
                    if (Frame[nLen - 1] != Crc(Frame))
                    {
                        Buf.RemoveAt(0);
                        continue;
                    }
                    Buf.RemoveRange(0, nLen);
                    if (Frame[1] == byAddressDevice || Frame[2] == byAddressDevice)
                        Frames.Add(Frame);
                }
            }
        }
    }
}
