// Stand-in for the TMS server, which cannot be had here: it answers the agent's VC (version check),
// AU (certification) and DT (data download) packets on 127.0.0.1, from the packages in a folder.
// A package is <TYPE>_<SERIAL>_<VERSION>_<Y|N>.tar.gz (Y: essential), with its update messages, one a
// line, in <TYPE>_<SERIAL>_<VERSION>_<Y|N>.txt beside it.
//   mono TmsServer.exe <package folder> [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace TmsServer
{
    class Package
    {
        public string Type, Serial, Version, Essential, Path;
        public string[] Messages;
        public byte[] Data;
    }

    class Program
    {
        const int BLOCK_SIZE = 8192;
        const string RES_OK = "0000";
        const string RES_CRC = "9001";         // 요청 CRC 불일치
        const string RES_NO_PACKAGE = "9002";  // 해당 타입의 패키지 없음
        const string RES_AUTH = "9003";        // 인증 Hash 불일치
        const string RES_BLOCK = "9004";       // AU 없이 요청했거나 범위를 벗어난 블럭

        [DllImport("NTMS_UtilLib.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void MakeCRC16Check(byte[] in_data, int in_len, byte[] outcrc);

        [DllImport("NTMS_UtilLib.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void TMS_MD5_HASH(byte[] pKey, int dwKeyLen, byte[] pData, int dwDataLen, byte[] pDigest);

        static string folder;
        static int port;

        static void Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("usage: TmsServer.exe <package folder> [port]");
                return;
            }
            folder = args[0];
            port = args.Length > 1 ? int.Parse(args[1]) : 10301;

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("TmsServer: 127.0.0.1:{0}, packages in {1}", port, Path.GetFullPath(folder));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            Package current = null;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] request;
                    while ((request = ReadFrame(stream)) != null)
                    {
                        string type = Text(request, 1, 2);
                        bool crcOk = Crc(request, request.Length - 2).SequenceEqual(request.Skip(request.Length - 2));
                        Console.WriteLine("{0} request{1}", type, crcOk ? "" : " with a wrong CRC");
                        byte[] answer;
                        if (type == "VC")
                            answer = VersionCheck(request, crcOk);
                        else if (type == "AU")
                            answer = Certification(request, crcOk, ref current);
                        else
                            answer = DataDownload(request, crcOk, current);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// STX, 2-letter type, 4-digit size (STX through ETX), fields, ETX, then 2 CRC bytes.
        /// </summary>
        static byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[7];
            if (!ReadFull(stream, head, 0, 7))
                return null;
            int size = int.Parse(Text(head, 3, 4));
            byte[] frame = new byte[size + 2];
            Buffer.BlockCopy(head, 0, frame, 0, 7);
            return ReadFull(stream, frame, 7, size + 2 - 7) ? frame : null;
        }

        static bool ReadFull(Stream stream, byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int len = stream.Read(buf, offset, count);
                if (len <= 0)
                    return false;
                offset += len;
                count -= len;
            }
            return true;
        }

        static byte[] VersionCheck(byte[] request, bool crcOk)
        {
            string fileIndex = Text(request, 7, 2);
            Package p = crcOk ? Newest(fileIndex) : null;
            string res = !crcOk ? RES_CRC : p == null ? RES_NO_PACKAGE : RES_OK;
            p = p ?? new Package { Type = fileIndex, Serial = "", Version = "", Essential = "", Messages = new string[0], Data = new byte[0] };

            List<byte> body = new List<byte>();
            Field(body, p.Type, 2);
            Field(body, p.Serial, 6);
            Field(body, res, 4);
            Field(body, p.Essential, 1);
            Field(body, p.Version, 4);
            Field(body, "127.0.0.1", 16);
            Field(body, port.ToString(), 6);
            Field(body, Math.Min(p.Data.Length, 999999).ToString(), 6);
            for (int i = 0; i < 5; i++)
                Field(body, i < p.Messages.Length ? p.Messages[i] : "", 60);
            Field(body, "", 80);
            return Frame("VC", body);
        }

        static byte[] Certification(byte[] request, bool crcOk, ref Package current)
        {
            string fileIndex = Text(request, 7, 2);
            string toolSerial = Text(request, 9, 6);
            string ipAndTime = Encoding.UTF8.GetString(request, 25, 28);
            string hash = Text(request, 53, 32);

            string res = RES_OK;
            current = null;
            if (!crcOk)
                res = RES_CRC;
            else if (hash != Md5("XXXXXXXXXX", Encoding.UTF8.GetBytes(ipAndTime)))
                res = RES_AUTH;
            else
            {
                // 도구 자신의 새 패키지가 있으면 요청한 타입보다 먼저 보낸다.
                Package tool = Newest("01");
                current = (tool != null && String.CompareOrdinal(tool.Serial, toolSerial) > 0) ? tool : Newest(fileIndex);
                if (current == null)
                    res = RES_NO_PACKAGE;
            }

            List<byte> body = new List<byte>();
            Field(body, current != null ? current.Type : fileIndex, 2);
            Field(body, current != null ? current.Serial : "", 6);
            Field(body, res, 4);
            Field(body, current != null ? ((current.Data.Length + BLOCK_SIZE - 1) / BLOCK_SIZE).ToString("D6") : "", 6);
            Field(body, "", 80);
            return Frame("AU", body);
        }

        static byte[] DataDownload(byte[] request, bool crcOk, Package current)
        {
            int blockIndex = int.Parse(Text(request, 9, 6));
            int blockCount = current != null ? (current.Data.Length + BLOCK_SIZE - 1) / BLOCK_SIZE : 0;
            byte[] data = new byte[0];
            string res, hash = "";
            if (!crcOk)
                res = RES_CRC;
            else if (current == null || blockIndex > blockCount)
                res = RES_BLOCK;
            else if (blockIndex == 0)
                res = "DT00";   // 마지막 블럭 수신 후의 파일 확인
            else
            {
                res = RES_OK;
                int offset = (blockIndex - 1) * BLOCK_SIZE;
                data = current.Data.Skip(offset).Take(BLOCK_SIZE).ToArray();
                if (blockIndex == blockCount)
                    hash = Md5("MD5KEY_XXX", current.Data);
            }

            List<byte> body = new List<byte>();
            Field(body, current != null ? current.Type : Text(request, 7, 2), 2);
            Field(body, res, 4);
            Field(body, hash, 32);
            Field(body, blockIndex.ToString("D6"), 6);
            Field(body, data.Length.ToString(), 4);
            body.AddRange(data);
            body.AddRange(new byte[BLOCK_SIZE - data.Length]);
            Field(body, "", 80);
            return Frame("DT", body);
        }

        /// <summary>
        /// The newest package of a type: the highest serial among the folder's TYPE_SERIAL_VERSION_E.tar.gz.
        /// </summary>
        static Package Newest(string type)
        {
            Package p = Directory.GetFiles(folder, type + "_*.tar.gz")
                .Select(path => new { path, parts = Path.GetFileName(path).Replace(".tar.gz", "").Split('_') })
                .Where(x => x.parts.Length == 4)
                .OrderByDescending(x => x.parts[1], StringComparer.Ordinal)
                .Select(x => new Package { Type = x.parts[0], Serial = x.parts[1], Version = x.parts[2], Essential = x.parts[3], Path = x.path })
                .FirstOrDefault();
            if (p != null)
            {
                string txt = p.Path.Replace(".tar.gz", ".txt");
                p.Messages = File.Exists(txt) ? File.ReadAllLines(txt) : new string[0];
                p.Data = File.ReadAllBytes(p.Path);
            }
            return p;
        }

        static byte[] Frame(string type, List<byte> body)
        {
            List<byte> frame = new List<byte> { 0x02 };
            frame.AddRange(Encoding.ASCII.GetBytes(type));
            frame.AddRange(Encoding.ASCII.GetBytes((1 + 2 + 4 + body.Count + 1).ToString("D4")));
            frame.AddRange(body);
            frame.Add(0x03);
            frame.AddRange(Crc(frame.ToArray(), frame.Count));
            return frame.ToArray();
        }

        /// <summary>
        /// A fixed-width field: the text's UTF-8 bytes, cut at a character boundary and padded with spaces.
        /// </summary>
        static void Field(List<byte> body, string value, int width)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            int len = Math.Min(bytes.Length, width);
            while (len < bytes.Length && len > 0 && (bytes[len] & 0xC0) == 0x80)
                len--;
            body.AddRange(bytes.Take(len));
            body.AddRange(Enumerable.Repeat((byte)' ', width - len));
        }

        static string Text(byte[] buf, int index, int count)
        {
            return Encoding.UTF8.GetString(buf, index, count).Trim();
        }

        static byte[] Crc(byte[] data, int len)
        {
            byte[] crc = new byte[3];
            MakeCRC16Check(data, len, crc);
            return new[] { crc[0], crc[1] };
        }

        static string Md5(string key, byte[] data)
        {
            byte[] digest = new byte[32];
            TMS_MD5_HASH(Encoding.UTF8.GetBytes(key), key.Length, data, data.Length, digest);
            return Encoding.ASCII.GetString(digest);
        }
    }
}
