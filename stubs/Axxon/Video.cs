// Stand-in for the Axxon camera server: makes the clip of an export, a small MP4 (H.264, one I_PCM picture
// a second) that shows the camera and the time of each frame, so its bytes depend on camera and window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Axxon
{
    static class Video
    {
        const int Amplada = 128, Alcada = 96, MaxFotogrames = 60;

        public static byte[] Crear(string camera, DateTime inici, DateTime final)
        {
            double segons = (final - inici).TotalSeconds;
            int n = Math.Max(1, Math.Min(MaxFotogrames, (int)Math.Ceiling(segons)));
            uint delta = (uint)Math.Max(1, Math.Round(segons * 1000 / n));
            byte[] sps = Nal(0x67, Sps()), pps = Nal(0x68, Pps());
            var mostres = new List<byte[]>();
            for (int i = 0; i < n; i++)
            {
                byte[] nal = Nal(0x65, Fotograma(camera, inici, inici.AddMilliseconds(i * (double)delta), n > 1 ? (double)i / (n - 1) : 1, i));
                mostres.Add(Concat(U32((uint)nal.Length), nal));
            }
            uint durada = (uint)n * delta;
            uint creacio = (uint)(inici - new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            byte[] ftyp = Caixa("ftyp", Encoding.ASCII.GetBytes("isom"), U32(512), Encoding.ASCII.GetBytes("isomiso2avc1mp41"));
            byte[] moov = Moov(sps, pps, mostres, delta, durada, creacio, 0);
            moov = Moov(sps, pps, mostres, delta, durada, creacio, (uint)(ftyp.Length + moov.Length + 8));
            byte[] mdat = Caixa("mdat", mostres.ToArray());
            return Concat(ftyp, moov, mdat);
        }

        static byte[] Moov(byte[] sps, byte[] pps, List<byte[]> mostres, uint delta, uint durada, uint creacio, uint posicio)
        {
            byte[] matriu = Concat(U32(0x10000), U32(0), U32(0), U32(0), U32(0x10000), U32(0), U32(0), U32(0), U32(0x40000000));
            byte[] avcC = Caixa("avcC", new byte[] { 1, 66, 0xC0, 30, 0xFF, 0xE1 }, U16((ushort)sps.Length), sps, new byte[] { 1 }, U16((ushort)pps.Length), pps);
            byte[] nomCompressor = new byte[32];
            byte[] avc1 = Caixa("avc1", new byte[6], U16(1), U16(0), U16(0), new byte[12], U16(Amplada), U16(Alcada),
                U32(0x480000), U32(0x480000), U32(0), U16(1), nomCompressor, U16(0x18), U16(0xFFFF), avcC);
            byte[] stbl = Caixa("stbl",
                CaixaPlena("stsd", 0, 0, U32(1), avc1),
                CaixaPlena("stts", 0, 0, U32(1), U32((uint)mostres.Count), U32(delta)),
                CaixaPlena("stsc", 0, 0, U32(1), U32(1), U32((uint)mostres.Count), U32(1)),
                CaixaPlena("stsz", 0, 0, U32(0), U32((uint)mostres.Count), Concat(mostres.Select(m => U32((uint)m.Length)).ToArray())),
                CaixaPlena("stco", 0, 0, U32(1), U32(posicio)));
            byte[] minf = Caixa("minf",
                CaixaPlena("vmhd", 0, 1, U16(0), U16(0), U16(0), U16(0)),
                Caixa("dinf", CaixaPlena("dref", 0, 0, U32(1), CaixaPlena("url ", 0, 1))),
                stbl);
            byte[] mdia = Caixa("mdia",
                CaixaPlena("mdhd", 0, 0, U32(creacio), U32(creacio), U32(1000), U32(durada), U16(0x55C4), U16(0)),
                CaixaPlena("hdlr", 0, 0, U32(0), Encoding.ASCII.GetBytes("vide"), new byte[12], Encoding.ASCII.GetBytes("VideoHandler\0")),
                minf);
            byte[] tkhd = CaixaPlena("tkhd", 0, 3, U32(creacio), U32(creacio), U32(1), U32(0), U32(durada), new byte[8],
                U16(0), U16(0), U16(0), U16(0), matriu, U32(Amplada << 16), U32(Alcada << 16));
            byte[] mvhd = CaixaPlena("mvhd", 0, 0, U32(creacio), U32(creacio), U32(1000), U32(durada), U32(0x10000), U16(0x100),
                new byte[10], matriu, new byte[24], U32(2));
            return Caixa("moov", mvhd, Caixa("trak", tkhd, mdia));
        }

        // Seqüència: perfil Baseline, nivell 3.0, 128x96, pic_order_cnt_type 2, sense VUI.
        static byte[] Sps()
        {
            var b = new Bits();
            b.U(8, 66); b.U(8, 0xC0); b.U(8, 30);
            b.UE(0); b.UE(0); b.UE(2); b.UE(1); b.U(1, 0);
            b.UE(Amplada / 16 - 1); b.UE(Alcada / 16 - 1);
            b.U(1, 1); b.U(1, 1); b.U(1, 0); b.U(1, 0);
            b.Final();
            return b.ToArray();
        }

        static byte[] Pps()
        {
            var b = new Bits();
            b.UE(0); b.UE(0); b.U(1, 0); b.U(1, 0); b.UE(0); b.UE(0); b.UE(0);
            b.U(1, 0); b.U(2, 0); b.SE(0); b.SE(0); b.SE(0);
            b.U(1, 1); b.U(1, 0); b.U(1, 0);
            b.Final();
            return b.ToArray();
        }

        // Una imatge IDR amb tots els macroblocs I_PCM (mostres sense comprimir).
        static byte[] Fotograma(string camera, DateTime inici, DateTime moment, double avanc, int index)
        {
            byte[,] y = new byte[Alcada, Amplada];
            int h = camera.Aggregate(7, (a, c) => a * 31 + c) & 0x7FFFFFFF;
            for (int f = 0; f < Alcada; f++)
                for (int c = 0; c < Amplada; c++)
                    y[f, c] = 40;
            Text(y, "CAM " + (camera.Length > 6 ? camera.Substring(0, 6) : camera), 4, 4);
            Text(y, moment.ToString("yyyy-MM-dd"), 4, 25);
            Text(y, moment.ToString("HH:mm:ss"), 4, 46);
            int llarg = (int)Math.Round(avanc * 118);
            for (int f = 72; f < 86; f++)
                for (int c = 4; c < 124; c++)
                {
                    bool vora = f == 72 || f == 85 || c == 4 || c == 123;
                    if (vora || c - 5 < llarg) y[f, c] = 200;
                }
            byte cb = (byte)(128 + (h % 7 - 3) * 12), cr = (byte)(128 + (h / 7 % 7 - 3) * 12);

            var b = new Bits();
            b.UE(0); b.UE(7); b.UE(0); b.U(4, 0); b.UE((uint)(index % 65536));
            b.U(1, 0); b.U(1, 0); b.SE(0); b.UE(1);
            for (int mf = 0; mf < Alcada / 16; mf++)
                for (int mc = 0; mc < Amplada / 16; mc++)
                {
                    b.UE(25);
                    b.Alinear();
                    for (int f = 0; f < 16; f++)
                        for (int c = 0; c < 16; c++)
                            b.U(8, y[mf * 16 + f, mc * 16 + c]);
                    for (int i = 0; i < 64; i++) b.U(8, cb);
                    for (int i = 0; i < 64; i++) b.U(8, cr);
                }
            b.Final();
            return b.ToArray();
        }

        static readonly Dictionary<char, string> Lletres = new Dictionary<char, string>
        {
            ['0'] = "111101101101111", ['1'] = "010110010010111", ['2'] = "111001111100111", ['3'] = "111001111001111",
            ['4'] = "101101111001001", ['5'] = "111100111001111", ['6'] = "111100111101111", ['7'] = "111001001001001",
            ['8'] = "111101111101111", ['9'] = "111101111001111", [':'] = "000010000010000", ['-'] = "000000111000000",
            ['C'] = "111100100100111", ['A'] = "111101111101101", ['M'] = "101111111101101",
        };

        static void Text(byte[,] y, string text, int x0, int y0)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!Lletres.TryGetValue(text[i], out string g)) continue;
                for (int p = 0; p < 15; p++)
                    if (g[p] == '1')
                        for (int dy = 0; dy < 3; dy++)
                            for (int dx = 0; dx < 3; dx++)
                            {
                                int f = y0 + p / 3 * 3 + dy, c = x0 + i * 12 + p % 3 * 3 + dx;
                                if (f < Alcada && c < Amplada) y[f, c] = 235;
                            }
            }
        }

        // Unitat NAL: capçalera i bytes amb prevenció d'emulació del codi d'inici.
        static byte[] Nal(byte capcalera, byte[] rbsp)
        {
            var r = new List<byte>(rbsp.Length + 16) { capcalera };
            int zeros = 0;
            foreach (byte x in rbsp)
            {
                if (zeros >= 2 && x <= 3) { r.Add(3); zeros = 0; }
                r.Add(x);
                zeros = x == 0 ? zeros + 1 : 0;
            }
            return r.ToArray();
        }

        class Bits
        {
            readonly List<byte> bytes = new List<byte>();
            int actual, n;
            public void U(int bits, uint v) { for (int i = bits - 1; i >= 0; i--) Bit((v >> i) & 1); }
            public void UE(uint v) { uint w = v + 1; int l = 32 - System.Numerics.BitOperations.LeadingZeroCount(w); U(l - 1, 0); U(l, w); }
            public void SE(int v) { UE(v <= 0 ? (uint)(-2 * v) : (uint)(2 * v - 1)); }
            public void Alinear() { while (n != 0) Bit(0); }
            public void Final() { Bit(1); Alinear(); }
            public byte[] ToArray() => bytes.ToArray();
            void Bit(uint b) { actual = (actual << 1) | (int)b; if (++n == 8) { bytes.Add((byte)actual); actual = 0; n = 0; } }
        }

        static byte[] Caixa(string tipus, params byte[][] parts)
        {
            byte[] cos = Concat(parts);
            return Concat(U32((uint)(cos.Length + 8)), Encoding.ASCII.GetBytes(tipus), cos);
        }

        static byte[] CaixaPlena(string tipus, byte versio, uint flags, params byte[][] parts)
            => Caixa(tipus, Concat(new byte[] { versio, (byte)(flags >> 16), (byte)(flags >> 8), (byte)flags }, Concat(parts)));

        static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static byte[] U32(int v) => U32((uint)v);
        static byte[] U16(ushort v) => new[] { (byte)(v >> 8), (byte)v };
        static byte[] U16(int v) => U16((ushort)v);
        static byte[] Concat(params byte[][] parts)
        {
            var r = new byte[parts.Sum(p => p.Length)];
            int o = 0;
            foreach (var p in parts) { Buffer.BlockCopy(p, 0, r, o, p.Length); o += p.Length; }
            return r;
        }
    }
}
