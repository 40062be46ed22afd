/*
 * Stand-in for the KRR-6FS receiver (the device behind the USB serial adapter; see run).
 * Usage: mono KrrDevice.exe LINE STATE
 * It reads requests from LINE (the far end of the pty pair whose other end the program opens) and
 * answers them from its own state, the way KRRClass expects: the reply starts with the echo of the
 * request (the line is half duplex), then the request's command with its top bit cleared.
 *   read parameters  BF 00              -> echo, 3F 00, rate code, ID 01 0F
 *   write parameters DF 00 r0 r1 01 0F  -> echo, 5F 00; the rate code becomes r0 r1
 *   read data        BF 7F addr count   -> echo, 3F 7F addr count, then count values from addr,
 *                                          each as two bytes of one nibble, high nibble first
 * The rate code starts at 115200 (00 0A); 00 00 is 1250000. The data values are the buttons'
 * high and low byte and PA1..PA4, read from STATE at each request: one line "BBBB A1 A2 A3 A4"
 * (buttons as four hex digits, then four decimals 0..255). While STATE is missing the receiver is
 * off and sends nothing.
 */
using System;
using System.IO;

namespace KrrDevice
{
    class KrrDevice
    {
        static byte[] rateCode = { 0x00, 0x0A };
        static readonly byte[] id = { 0x01, 0x0F };

        static void Main(string[] args)
        {
            string statePath = args[1];
            // One stream a direction: a Mono FileStream that has read sends those bytes again when
            // it is then written to.
            using (FileStream line = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (FileStream send = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                while (true)
                {
                    byte[] request = readRequest(line);
                    if (request == null || !File.Exists(statePath))
                    {
                        continue;
                    }
                    byte[] reply = answer(request, statePath);
                    if (reply != null)
                    {
                        send.Write(reply, 0, reply.Length);
                        send.Flush();
                    }
                }
            }
        }

        /*要求を1つ読む。知らないバイトは読み捨てて null を返す*/
        static byte[] readRequest(FileStream line)
        {
            byte command = readByte(line);
            if (command == 0xdf)
            {
                return new byte[] { command, readByte(line), readByte(line), readByte(line), readByte(line), readByte(line) };
            }
            if (command != 0xbf)
            {
                return null;
            }
            byte sub = readByte(line);
            if (sub == 0x00)
            {
                return new byte[] { command, sub };
            }
            if (sub == 0x7f)
            {
                return new byte[] { command, sub, readByte(line), readByte(line) };
            }
            return null;
        }

        static byte readByte(FileStream line)
        {
            int b = line.ReadByte();
            if (b < 0)
            {
                // The program side of the line has gone: the receiver is unplugged.
                Environment.Exit(0);
            }
            return (byte)b;
        }

        static byte[] answer(byte[] request, string statePath)
        {
            MemoryStream reply = new MemoryStream();
            reply.Write(request, 0, request.Length);
            reply.WriteByte((byte)(request[0] & 0x7f));
            reply.WriteByte(request[1]);
            if (request[0] == 0xdf)
            {
                rateCode = new byte[] { request[2], request[3] };
            }
            else if (request[1] == 0x00)
            {
                reply.Write(rateCode, 0, 2);
                reply.Write(id, 0, 2);
            }
            else
            {
                int[] values = readState(statePath);
                if (values == null)
                {
                    return null;
                }
                reply.WriteByte(request[2]);
                reply.WriteByte(request[3]);
                for (int i = request[2]; i < request[2] + request[3]; i++)
                {
                    int v = i < values.Length ? values[i] : 0;
                    reply.WriteByte((byte)((v >> 4) & 0x0f));
                    reply.WriteByte((byte)(v & 0x0f));
                }
            }
            return reply.ToArray();
        }

        /*状態ファイルから、ボタンの上位・下位バイトと PA1..PA4 を読む。読めない行なら null*/
        static int[] readState(string statePath)
        {
            try
            {
                string[] s = File.ReadAllText(statePath).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                int buttons = Convert.ToUInt16(s[0], 16);
                return new[] { buttons >> 8, buttons & 0xff, int.Parse(s[1]), int.Parse(s[2]), int.Parse(s[3]), int.Parse(s[4]) };
            }
            catch (Exception)
            {
                // A file that is missing or half written at this moment: no answer to this request.
                return null;
            }
        }
    }
}
