/*
 * Represents a 2D affine transform as a six-value HALCON homogeneous matrix, with its inverse
 * computed at construction, and maps points forward or backward through it. Every ConvertPoints
 * overload sends its coordinates through AffineTransPoint2d and picks Matrix or MatrixInvert by
 * isInvert. GenerateCropMatrixs splits a flat value list into one matrix per image and pads with
 * identity transforms when too few values arrive.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Forms;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 裁剪矩阵
    /// </summary>
    public class CropMatrix
    {
        /// <summary>
        /// Six values in HALCON's 2D homogeneous order; the identity is 1, 0, 0, 0, 1, 0.
        /// </summary>
        public HTuple Matrix { get; set; } = new HTuple();

        /// <summary>
        /// Set only by the constructors, so assigning Matrix later leaves this holding the old
        /// inverse; set both together.
        /// </summary>
        public HTuple MatrixInvert { get; set; } = new HTuple();

        public CropMatrix()
        {
            HTuple output;
            HOperatorSet.HomMat2dIdentity(out output);
            Matrix = new HTuple(output);
            MatrixInvert = new HTuple(output);
        }

        /// <summary>
        /// Takes the six matrix values and inverts them once here, so later isInvert calls need no
        /// further inversion.
        /// </summary>
        public CropMatrix(List<double> list)
        {
            Matrix = new HTuple(list.ToArray());
            HOperatorSet.HomMat2dInvert(Matrix, out HTuple output);
            MatrixInvert = new HTuple(output);
        }

        /// <summary>
        /// Reads the list as interleaved row, column pairs and returns them in the same layout; an
        /// odd trailing value is dropped, so [10, 20, 30] transforms only (10, 20).
        /// </summary>
        public List<double> ConvertPoints(List<double> list, bool isInvert = false)
        {
            List<double> rows = new List<double>();
            List<double> columns = new List<double>();
            for (int i = 0; i < list.Count - 1; i += 2)
            {
                rows.Add(list[i]);
                columns.Add(list[i + 1]);
            }
            HOperatorSet.AffineTransPoint2d(isInvert ? MatrixInvert : Matrix, new HTuple(rows.ToArray()), new HTuple(columns.ToArray()), out HTuple qRow, out HTuple qColumn);

            List<double> lst = new List<double>();
            for (int i = 0; i < qRow.Length && i < qColumn.Length; i++)
            {
                lst.Add(qRow.DArr[i]);
                lst.Add(qColumn.DArr[i]);
            }
            return lst;
        }

        public List<PointF> ConvertPoints(List<PointF> list, bool isInvert = false)
        {
            // Point X is passed as the row and Y as the column, and the results go back into X and
            // Y the same way.
            HOperatorSet.AffineTransPoint2d(isInvert ? MatrixInvert : Matrix,
                new HTuple(
                    list.Select(u => u.X).ToArray()),
                new HTuple(
                        list.Select(u => u.Y).ToArray()),
                out HTuple qRow,
                out HTuple qColumn);

            List<PointF> pts = new List<PointF>();
            for (int i = 0; i < qRow.Length && i < qColumn.Length; i++)
            {
                pts.Add(new PointF((float)qRow.DArr[i], (float)qColumn.DArr[i]));
            }
            return pts;
        }

        public PointRectangle ConvertPoints(PointRectangle rect, bool isInvert = false)
        {
            var points = rect.GetPoints().ToList();
            HOperatorSet.AffineTransPoint2d(isInvert ? MatrixInvert : Matrix,
                new HTuple(points.Select(u => u.X).ToArray()),
                new HTuple(points.Select(u => u.Y).ToArray()),
                out HTuple qRow,
                out HTuple qColumn);

            List<PointF> pts = new List<PointF>();
            for (int i = 0; i < qRow.Length && i < qColumn.Length; i++)
            {
                pts.Add(new PointF((float)qRow.DArr[i], (float)qColumn.DArr[i]));
            }
            // The rectangle is rebuilt from its transformed corner points, so a rotation yields a
            // non-axis-aligned rectangle.
            return new PointRectangle(pts);
        }

        public static List<CropMatrix> GenerateCropMatrixs(List<double> list, int imageNums, out bool isNotEnough)
        {
            List<CropMatrix> ret = new List<CropMatrix>();
            // Takes only complete groups of six: 14 values give matrices from indices 0 and 6, and
            // the last 2 are ignored.
            for (int i = 0; i < list.Count - 5; i += 6)
            {
                ret.Add(new CropMatrix(list.Skip(i).Take(6).ToList()));
            }
            isNotEnough = false;
            // Pads with identity matrices up to imageNums and flags the shortfall; extra groups
            // beyond imageNums are kept, not trimmed.
            while (ret.Count < imageNums)
            {
                ret.Add(new CropMatrix(new List<double>() { 1, 0, 0, 0, 1, 0 }));
                isNotEnough = true;
            }
            return ret;
        }
    }
}
