// Stand-in for the HalconDotNet vendor library (MVTec HALCON's .NET interface is not available on this machine); it holds only the members this code calls.
using System.Threading;

namespace HalconDotNet
{
    public static class HOperatorSet
    {
        /// <summary>
        /// Only these three system parameters exist in this stub, so GetSystem throws for any other
        /// name, while HALCON knows many more.
        /// </summary>
        private static readonly Dictionary<string, HTuple> SystemParams = new Dictionary<string, HTuple>
        {
            { "global_mem_cache", "exclusive" },
            { "temporary_mem_cache", "true" },
            { "parallelize_operators", "true" },
        };

        private static long _lastHandle;

        private static HTuple NewHandle() => HTuple.Of(Interlocked.Increment(ref _lastHandle));

        private static void CheckHandle(HTuple handle)
        {
            if (handle is null || handle.Length == 0)
                throw new HalconException("no handle given");
        }

        private static HObject Images(HObject image, Func<ImageData, ImageData> op) =>
            new HObject(image.All<ImageData>("image").Select(op));

        /// <summary>
        /// Stores any name and value without checking them, unlike HALCON, which rejects unknown
        /// system parameters.
        /// </summary>
        public static void SetSystem(HTuple systemParameter, HTuple value)
        {
            lock (SystemParams) SystemParams[systemParameter.S] = new HTuple(value);
        }

        public static void GetSystem(HTuple query, out HTuple information)
        {
            lock (SystemParams)
            {
                if (!SystemParams.TryGetValue(query.S, out var v))
                    throw new HalconException($"unknown system parameter '{query.S}'");
                information = new HTuple(v);
            }
        }

        /// <summary>
        /// Ignores both the interface name and the query and returns two empty tuples, whereas
        /// HALCON returns information from the named acquisition interface.
        /// </summary>
        public static void InfoFramegrabber(HTuple name, HTuple query, out HTuple information, out HTuple valueList)
        {
            information = new HTuple();
            valueList = new HTuple();
        }

        /// <summary>
        /// Only hands out a counter value and creates no model, so the clear operators below can
        /// only check that a handle was given.
        /// </summary>
        public static void CreateMetrologyModel(out HTuple metrologyHandle) => metrologyHandle = NewHandle();

        /// <summary>
        /// Unlike HALCON, the index is ignored and no metrology objects are removed.
        /// </summary>
        public static void ClearMetrologyObject(HTuple metrologyHandle, HTuple index) => CheckHandle(metrologyHandle);

        public static void ClearMetrologyModel(HTuple metrologyHandle) => CheckHandle(metrologyHandle);

        public static void CreateDataCode2dModel(HTuple symbolType, HTuple genParamName, HTuple genParamValue, out HTuple dataCodeHandle)
        {
            if (symbolType.Length != 1 || genParamName.Length != genParamValue.Length)
                throw new HalconException("data code model needs one symbol type and matching parameter names and values");
            dataCodeHandle = NewHandle();
        }

        public static void ClearDataCode2dModel(HTuple dataCodeHandle) => CheckHandle(dataCodeHandle);

        /// <summary>
        /// Checks only that the file exists and does not read it, whereas HALCON loads the model
        /// and fails on a file that holds no shape model.
        /// </summary>
        public static void ReadShapeModel(HTuple fileName, out HTuple modelID)
        {
            if (!File.Exists(fileName.S))
                throw new HalconException($"shape model file '{fileName.S}' not found");
            modelID = NewHandle();
        }

        public static void ClearShapeModel(HTuple modelID) => CheckHandle(modelID);

        public static void GetImageType(HObject image, out HTuple type) =>
            type = HTuple.Of(image.All<ImageData>("image").Select(i => (object)i.Type).ToArray());

        public static void CountChannels(HObject multiChannelImage, out HTuple channels) =>
            channels = HTuple.Of(multiChannelImage.All<ImageData>("image").Select(i => (object)i.Channels).ToArray());

        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
        {
            var list = image.All<ImageData>("image");
            pointer = HTuple.Of(list.Select(i => (object)i.Pointer(0)).ToArray());
            type = HTuple.Of(list.Select(i => (object)i.Type).ToArray());
            width = HTuple.Of(list.Select(i => (object)i.Width).ToArray());
            height = HTuple.Of(list.Select(i => (object)i.Height).ToArray());
        }

        public static void GetImagePointer3(HObject imageRGB, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue,
            out HTuple type, out HTuple width, out HTuple height)
        {
            var list = imageRGB.All<ImageData>("image");
            if (list.Any(i => i.Channels != 3))
                throw new HalconException("GetImagePointer3 needs three-channel images");
            pointerRed = HTuple.Of(list.Select(i => (object)i.Pointer(0)).ToArray());
            pointerGreen = HTuple.Of(list.Select(i => (object)i.Pointer(1)).ToArray());
            pointerBlue = HTuple.Of(list.Select(i => (object)i.Pointer(2)).ToArray());
            type = HTuple.Of(list.Select(i => (object)i.Type).ToArray());
            width = HTuple.Of(list.Select(i => (object)i.Width).ToArray());
            height = HTuple.Of(list.Select(i => (object)i.Height).ToArray());
        }

        public static void ScaleImage(HObject image, out HObject imageScaled, HTuple mult, HTuple add)
        {
            double m = mult.D, a = add.D;
            imageScaled = Images(image, i => i.Convert(i.Type, g => g * m + a));
        }

        public static void ConvertImageType(HObject image, out HObject imageConverted, HTuple newType)
        {
            string t = newType.S;
            imageConverted = Images(image, i => i.Convert(t));
        }

        /// <summary>
        /// The interpolation argument is ignored: each missing colour is the rounded mean of the
        /// 3x3 neighbours, whereas HALCON applies the chosen interpolation.
        /// </summary>
        public static void CfaToRgb(HObject cFAImage, out HObject rGBImage, HTuple cFAType, HTuple interpolation)
        {
            string t = cFAType.S;
            rGBImage = Images(cFAImage, i => i.CfaToRgb(t));
        }

        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            var items = objects.All<Iconic>("object");
            objectSelected = new HObject(index.DArr.Select(d =>
            {
                int k = (int)d;
                if (k != d || k < 1 || k > items.Count)
                    throw new HalconException($"object index {d} out of range 1..{items.Count}");
                return items[k - 1].Copy();
            }).ToList());
        }

        public static void GenRegionPolygonFilled(out HObject region, HTuple rows, HTuple columns) =>
            region = new HObject(new[] { RegionData.Polygon(rows.DArr, columns.DArr, true) });

        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            var list = regions.All<RegionData>("region");
            var a = new object[list.Count];
            var r = new object[list.Count];
            var c = new object[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                list[i].AreaCenter(out long ar, out double rr, out double cc);
                a[i] = ar;
                r[i] = rr;
                c[i] = cc;
            }
            area = HTuple.Of(a);
            row = HTuple.Of(r);
            column = HTuple.Of(c);
        }

        private static RegionData UnionAll(HObject regions) =>
            regions.All<RegionData>("region").Aggregate(RegionData.Empty, (u, r) => RegionData.Combine(u, r, true));

        public static void Intersection(HObject region1, HObject region2, out HObject regionIntersection)
        {
            var other = UnionAll(region2);
            regionIntersection = new HObject(region1.All<RegionData>("region").Select(r => RegionData.Combine(r, other, false)).ToList());
        }

        public static void Union2(HObject region1, HObject region2, out HObject regionUnion)
        {
            var other = UnionAll(region2);
            regionUnion = new HObject(region1.All<RegionData>("region").Select(r => RegionData.Combine(r, other, true)).ToList());
        }

        public static void GenContourPolygonXld(out HObject contour, HTuple row, HTuple col)
        {
            if (row.Length == 0 || row.Length != col.Length)
                throw new HalconException("contour needs the same non-zero number of rows and columns");
            contour = new HObject(new[] { new ContourData(row.DArr, col.DArr) });
        }

        public static void CloseContoursXld(HObject contours, out HObject closedContours)
        {
            closedContours = new HObject(contours.All<ContourData>("contour").Select(c =>
            {
                int n = c.Rows.Length;
                if (n > 1 && (c.Rows[0] != c.Rows[n - 1] || c.Cols[0] != c.Cols[n - 1]))
                    return new ContourData(c.Rows.Concat(new[] { c.Rows[0] }).ToArray(), c.Cols.Concat(new[] { c.Cols[0] }).ToArray());
                return (ContourData)c.Copy();
            }).ToList());
        }

        public static void GenRegionContourXld(HObject contour, out HObject region, HTuple mode)
        {
            bool filled = mode.S == "filled";
            if (!filled && mode.S != "margin")
                throw new HalconException($"unknown mode '{mode.S}'");
            region = new HObject(contour.All<ContourData>("contour").Select(c => RegionData.Polygon(c.Rows, c.Cols, filled)).ToList());
        }

        /// <summary>
        /// HALCON also accepts other modes such as 'center' and 'border_holes'.
        /// </summary>
        public static void GenContourRegionXld(HObject regions, out HObject contours, HTuple mode)
        {
            if (mode.S != "border")
                throw new HalconException($"contour mode '{mode.S}' is not supported");
            contours = new HObject(regions.All<RegionData>("region").SelectMany(r => r.Borders()).ToList());
        }

        public static void GetContourXld(HObject contour, out HTuple row, out HTuple col)
        {
            var list = contour.All<ContourData>("contour");
            if (list.Count != 1)
                throw new HalconException($"GetContourXld needs exactly one contour, got {list.Count}");
            row = new HTuple(list[0].Rows);
            col = new HTuple(list[0].Cols);
        }

        public static void HomMat2dIdentity(out HTuple homMat2DIdentity) =>
            homMat2DIdentity = new HTuple(new double[] { 1, 0, 0, 0, 1, 0 });

        public static void HomMat2dInvert(HTuple homMat2D, out HTuple homMat2DInvert)
        {
            var m = Matrix(homMat2D);
            double det = m[0] * m[4] - m[1] * m[3];
            if (Math.Abs(det) < 1e-12)
                throw new HalconException("matrix is not invertible");
            double a = m[4] / det, b = -m[1] / det, d = -m[3] / det, e = m[0] / det;
            homMat2DInvert = new HTuple(new[] { a, b, -(a * m[2] + b * m[5]), d, e, -(d * m[2] + e * m[5]) });
        }

        public static void AffineTransPoint2d(HTuple homMat2D, HTuple px, HTuple py, out HTuple qx, out HTuple qy)
        {
            var m = Matrix(homMat2D);
            double[] x = px.DArr, y = py.DArr;
            if (x.Length != y.Length)
                throw new HalconException("point tuples differ in length");
            qx = new HTuple(x.Select((v, i) => m[0] * v + m[1] * y[i] + m[2]).ToArray());
            qy = new HTuple(x.Select((v, i) => m[3] * v + m[4] * y[i] + m[5]).ToArray());
        }

        private static double[] Matrix(HTuple homMat2D)
        {
            var m = homMat2D.DArr;
            if (m.Length != 6)
                throw new HalconException($"a 2D homogeneous matrix has 6 values, got {m.Length}");
            return m;
        }
    }
}
