/*
 * Turns robot raster and trigger files into nested point lists, one inner list per row or line.
 * SRCreader wraps the lists from SrcReader as RasterPoint rows: it either keeps the file order
 * with a packed row and column ID, or reverses every odd row for a back-and-forth path. KLreader
 * reads a binary record stream and regroups it into rows by decoding the same packed IDs.
 * TriggerReader parses space-separated text into LANDALIAPoint groups, starting a new group when
 * the line-number field changes. ISelection declares a consumer that takes such a raster and
 * trigger points and reports through events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using SRCReaderWriter.Reader;

namespace TrigerAlgorithm
{
    public static class SRCreader
    {
        /// <summary>
        /// Чтение файла
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static List<List<RasterPoint>> ReadFile(string fileName)
        {
            List<List<CommonUtilities.OrientedPoint>> raster = new SrcReader(fileName).ReadRasterList();
            List<List<RasterPoint>> resultRaster = new List<List<RasterPoint>>();

            // When the reader yields null, the method returns an empty outer list, not null.
            if(raster!=null)
            {
                for (int i = 0; i < raster.Count; i++)
                {
                    resultRaster.Add(new List<RasterPoint>());
                    for (int j = 0; j < raster[i].Count; j++)
                    {
                        var point = raster[i][j];
                        // The ID packs the row index into the upper 32 bits and the column into
                        // the lower 32 bits, so i=2, j=5 gives 2·2^32+5 = 8589934597.
                        // KLreader.ConvertRaster splits it back the same way.
                        RasterPoint newPoint = new RasterPoint(){ID = (((long)i) << 32) + j,X=point.X,Y=point.Y,Z=point.Z,A=point.A,B=point.B,C=point.C};
                        resultRaster[i].Add(newPoint);
                    }
                }
            }
            return resultRaster;                     
        }

        public static List<List<RasterPoint>> ReadFileMeander(string fileName)
        {
            List<List<CommonUtilities.OrientedPoint>> raster = new SrcReader(fileName).ReadRasterList();
            List<List<RasterPoint>> resultRaster = new List<List<RasterPoint>>();

            if (raster != null)
            {
                for (int i = 0; i < raster.Count; i++)
                {
                    List<RasterPoint> line = new List<RasterPoint>();
                    for (int j = 0; j < raster[i].Count; j++)
                    {
                        var point = raster[i][j];
                        // Here the ID is only the row index, so every point in a row shares one
                        // ID, unlike ReadFile.
                        RasterPoint newPoint = new RasterPoint() { ID = i, X = point.X, Y = point.Y, Z = point.Z, A = point.A, B = point.B, C = point.C };
                        line.Add(newPoint);
                    }
                    // Rows 1, 3, 5 and so on are reversed, so consecutive rows run in opposite
                    // directions. Row 1 read as p0,p1,p2 comes out as p2,p1,p0.
                    if (i % 2 == 1)
                    {
                        line.Reverse();
                    }
                    resultRaster.Add(line);
                }
            }
            return resultRaster;    
        }
    }

    [Obsolete("dead format")]
    public static class KLreader
    {
        public static List<List<RasterPoint>> ReadFile(string fileName)
        {
            RasterPoint[] vectorRaster = null;

            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
                Int32 xLen = br.ReadInt32();
                Int32 yLen = br.ReadInt32();
                Int32 rEnInXYSigned = br.ReadInt32();
                // Each of the vectLen records that follow is an Int64 ID and then six singles, 32
                // bytes per record, read in file order.
                Int32 vectLen = br.ReadInt32();
                vectorRaster = new RasterPoint[vectLen];
                for (Int32 i = 0; i < vectLen; i++)
                {
                    vectorRaster[i] = new RasterPoint();
                    vectorRaster[i].ID = br.ReadInt64();
                    vectorRaster[i].X = br.ReadSingle();
                    vectorRaster[i].Y = br.ReadSingle();
                    vectorRaster[i].Z = br.ReadSingle();
                    vectorRaster[i].A = br.ReadSingle();
                    vectorRaster[i].B = br.ReadSingle();
                    vectorRaster[i].C = br.ReadSingle();
                }
                br.Close();
            }

            return ConvertRaster(vectorRaster);            
        }

        /// <summary>
        /// First pass finds the largest decoded row and column. The second pass fills a
        /// (maxRow+1)×(maxCol+1) grid by taking records strictly in array order, so the array must
        /// hold exactly that many records, row by row.
        /// </summary>
        private static List<List<RasterPoint>> ConvertRaster(RasterPoint[] rasterIn)
        {
            List<List<RasterPoint>> raster = new List<List<RasterPoint>>();

            if(rasterIn!=null)
            {
                int maxRow = 0;
                int maxCol = 0;

                for (int i = 0; i < rasterIn.Length; i++)
                {
                    Int64 id = rasterIn[i].ID;

                    int row = (int)(id >> 32);
                    // Shifting left and then arithmetically right by 32 keeps the low 32 bits,
                    // sign-extended. ID 8589934597 gives row 2 and col 5.
                    int col = (int)((id << 32) >> 32);

                    if (maxRow < row)
                    {
                        maxRow = row;
                    }
                    if (maxCol < col)
                    {
                        maxCol = col;
                    }
                }
                int index = 0;
                // With maxRow 1 and maxCol 2 this builds two rows of three points, using records 0
                // to 5 in order.
                for (int row = 0; row <= maxRow; row++)
                {
                    raster.Add(new List<RasterPoint>());
                    for (int col = 0; col <= maxCol; col++)
                    {
                        raster[row].Add(rasterIn[index]);
                        index++;
                    }
                }   
            }        
            return raster;
        }
    }
    
    public static class TriggerReader
    {
        /// <summary>
        /// Чтение входного файла
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static List<List<LANDALIAPoint>> ReadFile(string fileName)
        {
            // The file is opened read-only with read sharing and decoded as ASCII.
            System.IO.StreamReader streamReader = new System.IO.StreamReader(System.IO.File.Open(fileName,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read),Encoding.ASCII); 

            List<List<LANDALIAPoint>> landaliaData = new List<List<LANDALIAPoint>>();

            int currentLandaliaSetIndex = -1;
            List<LANDALIAPoint> points = new List<LANDALIAPoint>();

            // Only adjacent lines with equal line numbers share a group: line numbers 1,1,2,1 give
            // three groups [1,1], [2], [1]. A group is flushed when the number changes.
            while (!streamReader.EndOfStream)
            {
                TriggerPoint landaliaPoint = GetLANDALIAPoint(streamReader.ReadLine());
                // Lines rejected by GetLANDALIAPoint carry LineNumber -1 and are skipped without
                // ending the current group.
                if (landaliaPoint.LineNumber == -1)
                    continue; // a wrong line is no point
                if (currentLandaliaSetIndex != landaliaPoint.LineNumber && points.Count > 0)
                {
                    landaliaData.Add(points);
                    points = new List<LANDALIAPoint>();
                }
                currentLandaliaSetIndex = landaliaPoint.LineNumber;
                points.Add(new LANDALIAPoint() { X = landaliaPoint.X, Y = landaliaPoint.Y, Z = landaliaPoint.Z, A = landaliaPoint.A, B = landaliaPoint.B, C = landaliaPoint.C, LineNumber = landaliaPoint.LineNumber });
            }
            // The last group has no following change of line number to flush it, so it is added
            // here.
            if (points.Count > 0)
            {
                landaliaData.Add(points);
            }
            streamReader.Close();
            return landaliaData;
        }

        /// <summary>
        /// Форматирование строки
        /// </summary>
        /// <param name="line"></param>
        /// <returns>if error happens : default value(lineNumber=-1) </returns>
        private static TriggerPoint GetLANDALIAPoint(string line)
        {
            // With a limit of 10 the tenth part takes the rest of the line, so extra text ends up
            // in parts[9] and its float parse fails, leaving C at 0. Fewer than ten
            // space-separated fields gives a shorter array, and consecutive spaces count as empty
            // fields.
            string[] parts = line.Split(new char[] { ' ' }, 10);
            if (parts.Length != 10)
            {                
                System.Diagnostics.Trace.TraceWarning("wrong line in file: " + line);
                return new TriggerPoint() { LineNumber = -1 };
            }

            TriggerPoint landaliaPoint = new TriggerPoint();
            // parts[0] is not read. ID uses int.Parse with the current culture and throws on a
            // non-number, which ends the whole ReadFile. The other fields use TryParse with
            // invariant culture, so a bad field becomes 0 instead of an error; for LineNumber that
            // is 0, not the -1 reject marker.
            landaliaPoint.ID = int.Parse(parts[1]);
            int.TryParse(parts[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.LineNumber);
            float.TryParse(parts[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.TimeDelay_mus);
            float.TryParse(parts[4], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.X);
            float.TryParse(parts[5], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.Y);
            float.TryParse(parts[6], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.Z);
            float.TryParse(parts[7], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.A);
            float.TryParse(parts[8], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.B);
            float.TryParse(parts[9], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out landaliaPoint.C);
            return landaliaPoint;
        }
    }   

    /// <summary>
    /// Declares a consumer that is given a raster with a multiplicity factor, fed trigger points
    /// one by one, and ended with Finish. Output arrives only through the three events, which
    /// deliver lists of result points or of long values.
    /// </summary>
    public interface ISelection
    {
        void SetRaster(List<List<RasterPoint>> raster, int multiplicityFactor);
        void NewTriggerPoint(TriggerPoint point);
        bool IsInitialized();
        void Finish();
        event Action<List<TriggerResultPoint>> NewCoordinatesLine;
        event Action<List<TriggerResultPoint>> NewCoordinatesPortion;                       
        event Action<List<long>> NotUsedData;        
    }
}
