// Stand-in for the HalconDotNet vendor library (MVTec HALCON's .NET interface is not available on this machine); it holds only the members this code calls.
namespace HalconDotNet
{
    internal sealed class ContourData : Iconic
    {
        public readonly double[] Rows, Cols;

        public ContourData(double[] rows, double[] cols)
        {
            Rows = rows;
            Cols = cols;
        }

        public override Iconic Copy() => new ContourData((double[])Rows.Clone(), (double[])Cols.Clone());
    }

    /// <summary>
    /// Holds a region as a boolean mask over its bounding box, while HALCON stores regions as runs
    /// of pixels.
    /// </summary>
    internal sealed class RegionData : Iconic
    {
        public readonly int R0, C0, H, W;
        public readonly bool[] M;

        public RegionData(int r0, int c0, int h, int w)
        {
            R0 = r0;
            C0 = c0;
            H = Math.Max(h, 0);
            W = Math.Max(w, 0);
            M = new bool[H * W];
        }

        public static RegionData Empty => new RegionData(0, 0, 0, 0);

        public static RegionData Rectangle(int r1, int c1, int r2, int c2)
        {
            if (r2 < r1 || c2 < c1)
                throw new HalconException("rectangle corners are not ordered");
            var reg = new RegionData(r1, c1, r2 - r1 + 1, c2 - c1 + 1);
            for (int i = 0; i < reg.M.Length; i++) reg.M[i] = true;
            return reg;
        }

        public bool Has(int r, int c) =>
            r >= R0 && r < R0 + H && c >= C0 && c < C0 + W && M[(r - R0) * W + c - C0];

        private void Put(int r, int c)
        {
            if (r >= R0 && r < R0 + H && c >= C0 && c < C0 + W)
                M[(r - R0) * W + c - C0] = true;
        }

        public override Iconic Copy()
        {
            var reg = new RegionData(R0, C0, H, W);
            Array.Copy(M, reg.M, M.Length);
            return reg;
        }

        public void AreaCenter(out long area, out double row, out double col)
        {
            area = 0;
            double sr = 0, sc = 0;
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                    if (M[r * W + c])
                    {
                        area++;
                        sr += r + R0;
                        sc += c + C0;
                    }
            row = area == 0 ? 0 : sr / area;
            col = area == 0 ? 0 : sc / area;
        }

        private static int Rnd(double v) => (int)Math.Floor(v + 0.5);

        public static RegionData Polygon(double[] rows, double[] cols, bool filled)
        {
            if (rows.Length == 0 || rows.Length != cols.Length)
                throw new HalconException("polygon needs the same non-zero number of rows and columns");
            int rMin = (int)Math.Floor(rows.Min()), rMax = (int)Math.Ceiling(rows.Max());
            int cMin = (int)Math.Floor(cols.Min()), cMax = (int)Math.Ceiling(cols.Max());
            var reg = new RegionData(rMin, cMin, rMax - rMin + 1, cMax - cMin + 1);
            int n = rows.Length;
            if (filled && n > 2)
            {
                var xs = new List<double>();
                for (int r = (int)Math.Ceiling(rows.Min()); r <= (int)Math.Floor(rows.Max()); r++)
                {
                    xs.Clear();
                    for (int i = 0; i < n; i++)
                    {
                        double y0 = rows[i], x0 = cols[i], y1 = rows[(i + 1) % n], x1 = cols[(i + 1) % n];
                        if ((y0 <= r && y1 > r) || (y1 <= r && y0 > r))
                            xs.Add(x0 + (r - y0) * (x1 - x0) / (y1 - y0));
                    }
                    xs.Sort();
                    for (int k = 0; k + 1 < xs.Count; k += 2)
                        for (int c = (int)Math.Ceiling(xs[k] - 1e-9); c <= (int)Math.Floor(xs[k + 1] + 1e-9); c++)
                            reg.Put(r, c);
                }
            }
            for (int i = 0; i < n; i++)
            {
                double y0 = rows[i], x0 = cols[i], y1 = rows[(i + 1) % n], x1 = cols[(i + 1) % n];
                int steps = (int)Math.Ceiling(Math.Max(Math.Abs(y1 - y0), Math.Abs(x1 - x0)));
                for (int k = 0; k <= steps; k++)
                {
                    double t = steps == 0 ? 0 : (double)k / steps;
                    reg.Put(Rnd(y0 + (y1 - y0) * t), Rnd(x0 + (x1 - x0) * t));
                }
            }
            return reg;
        }

        public static RegionData Combine(RegionData a, RegionData b, bool union)
        {
            int r0, c0, r1, c1;
            if (union)
            {
                if (a.M.Length == 0) return (RegionData)b.Copy();
                if (b.M.Length == 0) return (RegionData)a.Copy();
                r0 = Math.Min(a.R0, b.R0); c0 = Math.Min(a.C0, b.C0);
                r1 = Math.Max(a.R0 + a.H, b.R0 + b.H); c1 = Math.Max(a.C0 + a.W, b.C0 + b.W);
            }
            else
            {
                r0 = Math.Max(a.R0, b.R0); c0 = Math.Max(a.C0, b.C0);
                r1 = Math.Min(a.R0 + a.H, b.R0 + b.H); c1 = Math.Min(a.C0 + a.W, b.C0 + b.W);
                if (r1 <= r0 || c1 <= c0) return Empty;
            }
            var reg = new RegionData(r0, c0, r1 - r0, c1 - c0);
            for (int r = r0; r < r1; r++)
                for (int c = c0; c < c1; c++)
                    if (union ? a.Has(r, c) || b.Has(r, c) : a.Has(r, c) && b.Has(r, c))
                        reg.M[(r - r0) * reg.W + c - c0] = true;
            return reg;
        }

        public List<ContourData> Borders()
        {
            var result = new List<ContourData>();
            var label = new int[M.Length];
            int next = 0;
            var stack = new Stack<int>();
            for (int start = 0; start < M.Length; start++)
            {
                if (!M[start] || label[start] != 0) continue;
                next++;
                label[start] = next;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int p = stack.Pop(), pr = p / W, pc = p % W;
                    for (int dr = -1; dr <= 1; dr++)
                        for (int dc = -1; dc <= 1; dc++)
                        {
                            int qr = pr + dr, qc = pc + dc;
                            if (qr < 0 || qr >= H || qc < 0 || qc >= W) continue;
                            int q = qr * W + qc;
                            if (M[q] && label[q] == 0)
                            {
                                label[q] = next;
                                stack.Push(q);
                            }
                        }
                }
                int id = next;
                result.Add(Trace(start / W, start % W, (r, c) =>
                    r >= 0 && r < H && c >= 0 && c < W && label[r * W + c] == id));
            }
            return result;
        }

        private ContourData Trace(int sr, int sc, Func<int, int, bool> inside)
        {
            var rows = new List<double>();
            var cols = new List<double>();
            int y = sr, x = sc, dy = 0, dx = 1;
            do
            {
                rows.Add(y + R0 - 0.5);
                cols.Add(x + C0 - 0.5);
                do
                {
                    y += dy;
                    x += dx;
                    int ndy, ndx;
                    if (Ahead(y, x, dy, dx, true, inside)) { ndy = -dx; ndx = dy; }
                    else if (Ahead(y, x, dy, dx, false, inside)) { ndy = dy; ndx = dx; }
                    else { ndy = dx; ndx = -dy; }
                    bool turned = ndy != dy || ndx != dx;
                    dy = ndy;
                    dx = ndx;
                    if (turned) break;
                } while (true);
            } while (y != sr || x != sc || dy != 0 || dx != 1);
            rows.Add(rows[0]);
            cols.Add(cols[0]);
            return new ContourData(rows.ToArray(), cols.ToArray());
        }

        private static bool Ahead(int y, int x, int dy, int dx, bool left, Func<int, int, bool> inside)
        {
            if (dx == 1) return left ? inside(y - 1, x) : inside(y, x);
            if (dy == 1) return left ? inside(y, x) : inside(y, x - 1);
            if (dx == -1) return left ? inside(y, x - 1) : inside(y - 1, x - 1);
            return left ? inside(y - 1, x - 1) : inside(y - 1, x);
        }
    }
}
