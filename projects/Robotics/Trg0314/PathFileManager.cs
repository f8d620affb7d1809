/*
 * Lists files in a folder and turns files of several formats into one flat list of CoordPlus
 * points. ReadFile picks a reader by extension, and each reader yields a list of lines, each a
 * list of points. A ConvertListOfListsToList overload then copies those points in order into the
 * result. For .trgdmp, ReadFileDump parses each text line with GetLANDALIAPoint and groups
 * consecutive points by line number. Item holds a short and a full file name and compares by the
 * short one, which GetFiles uses to drop duplicates.
 */
namespace Trg0314
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    
    public class PathFileManager
    {
        /// <summary>
        /// ext serves as a search pattern such as *.src, applied to the top folder only; subfolders
        /// are not searched.
        /// </summary>
        public static System.Collections.Generic.List<Item> GetFiles(string root, string ext)
        {
            System.Collections.Generic.List<Item> result = new List<Item>();

            System.Collections.Generic.IEnumerable<string> get_items = System.IO.Directory.EnumerateFiles(
                root, 
                ext, 
                System.IO.SearchOption.TopDirectoryOnly);

            foreach (string item in get_items)
            {
                string full_name = System.IO.Path.GetFullPath(item);
                // Replace removes every occurrence of root, not just a prefix: root C:\data\ and
                // file C:\data\a.src give a.src. If root is relative or spelled differently from
                // the full path, nothing is removed and the short name is the whole path.
                string name = full_name.Replace(root, "");
                Item new_item = new Item(name, full_name);

                // Contains goes through Item.Equals, so a later file with the same short name is
                // skipped; each check scans the whole list.
                if (result.Contains(new_item) == false)
                {
                    result.Add(new_item);
                }
            }

            return result;
        }

        public static System.Collections.Generic.List<Trg0314.CoordPlus> ReadFile(string fullName)
        {
            string ext = System.IO.Path.GetExtension(fullName);

            // Matching is exact and case-sensitive on the extension including its dot, so .SRC or
            // a name without extension ends in NotSupportedException.
            switch (ext)
            {
                case ".src":
                    return ReadSrc(fullName);
                case ".rosl":
                case ".ross":
                    return ReadRasterFromRos(fullName);
                case ".pcapng":
                    return ReadPcapng(fullName);
                case ".trgdmp":
                    return ReadTrgDmp(fullName);
                default:
                    throw new System.NotSupportedException();
            }
        }

        public static System.Collections.Generic.List<Trg0314.CoordPlus> ReadSrc(string filePath)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.RasterPoint>>
                raster = TrigerAlgorithm.SRCreader.ReadFile(filePath);
            System.Collections.Generic.List<Trg0314.CoordPlus> result = new List<Trg0314.CoordPlus>();

            ConvertListOfListsToList(raster, result);

            return result;
        }

        public static System.Collections.Generic.List<Trg0314.CoordPlus> ReadRasterFromRos(string rosFilePath)
        {
            // LoadFileFromPackage yields a file path, which is read below and then deleted.
            string file = new SimulationProjectFormat.NewROS(rosFilePath).FineRaster.LoadFileFromPackage();

            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.RasterPoint>>
                raster = TrigerAlgorithm.SRCreader.ReadFile(file);

            for (int i = 0; i < raster.Count; i++)
            {
                if (i % 2 == 1)
                {
                    raster[i].Reverse();
                }
            }

            System.Collections.Generic.List<Trg0314.CoordPlus> result = new List<Trg0314.CoordPlus>();

            ConvertListOfListsToList(raster, result);

            // Deletion comes after conversion because the reader needs the file; if reading
            // throws, this step is not reached.
            if (System.IO.File.Exists(file) == true)
            {
                System.IO.File.Delete(file);
            }

            return result;
        }

        public static System.Collections.Generic.List<Trg0314.CoordPlus> ReadPcapng(string pcapngFilePath)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.LANDALIAPoint>>
                raster = TrigerAlgorithm.PCAPNGReader.ReadFile(pcapngFilePath);
            System.Collections.Generic.List<Trg0314.CoordPlus> result = new List<Trg0314.CoordPlus>();

            // The LANDALIAPoint overload stores each point's line number as its ID.
            ConvertListOfListsToList(raster, result);

            return result;
        }

        public static System.Collections.Generic.List<Trg0314.CoordPlus> ReadTrgDmp(string trgDmpFilePath)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint>>
                raster = ReadFileDump(trgDmpFilePath);
            System.Collections.Generic.List<Trg0314.CoordPlus> result = new List<Trg0314.CoordPlus>();

            // Unlike the other readers, ID gets the dump line number and ID_debug keeps the
            // point's own ID.
            ConvertListOfListsToList(raster, result);

            return result;
        }

        public static System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint>>
            ReadFileDump(string fileName)
        {
            // Opened read-only with FileShare.Read, so others may keep reading the file, and
            // decoded as ASCII.
            System.IO.StreamReader sr = new System.IO.StreamReader(
                System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read),
                System.Text.Encoding.ASCII);

            string line;

            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint>>
                result = new System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint>>();

            // Starting at -1 with an empty currentList lets the first valid point open the first
            // group without pushing an empty list.
            int lastLineNumber = -1;

            System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint> currentList =
                new System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint>();

            while (sr.EndOfStream == false)
            {
                line = sr.ReadLine();

                // Rejected lines are skipped without closing the current group, so points on
                // either side with the same line number stay together.
                TrigerAlgorithm.TriggerPoint point = GetLANDALIAPoint(line);
                if (point == null)
                    continue; // a wrong line is no point

                // A new group starts whenever the line number differs from the previous point's,
                // and groups are never merged: line numbers 1,1,2,2,1 give [1,1], [2,2], [1].
                if ((lastLineNumber != point.LineNumber) &&
                    (currentList.Count > 0))
                {
                    result.Add(currentList);
                    currentList = new List<TrigerAlgorithm.TriggerPoint>();
                }

                currentList.Add(point);
                lastLineNumber = point.LineNumber;
            }

            // Flushes the last group; an empty file or one with only rejected lines gives an empty
            // result.
            if (currentList.Count > 0)
            {
                result.Add(currentList);
            }

            sr.Close();

            return result;
        }


        private static TrigerAlgorithm.TriggerPoint GetLANDALIAPoint(string line)
        {
            // Splits into at most 10 parts, so extra text stays in the tenth part; consecutive
            // spaces create empty parts that still count toward the 10.
            string[] split_data = line.Split(new char[] { ' ' }, 10);

            // Fewer than 10 parts marks a short line, which is logged as a warning and returned as
            // null for ReadFileDump to skip.
            if (split_data.Length != 10)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "wrong line in file: " + line);

                return null;
            }

            TrigerAlgorithm.TriggerPoint result = new TrigerAlgorithm.TriggerPoint();

            // Part 0 is not used. ID goes through Int32.Parse with the current culture and throws
            // on bad text, so a malformed ID ends the whole read, unlike the fields below.
            result.ID = System.Int32.Parse(split_data[1]);

            // The remaining fields use TryParse with invariant culture and NumberStyles.Any: a
            // failed parse leaves the field at 0, and because thousands separators are allowed,
            // 1,5 reads as 15.
            int.TryParse(split_data[2], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.LineNumber);

            float.TryParse(split_data[3], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.TimeDelay_mus);

            float.TryParse(split_data[4], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.X);

            float.TryParse(split_data[5], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.Y);

            float.TryParse(split_data[6], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.Z);

            float.TryParse(split_data[7], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.A);

            float.TryParse(split_data[8], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.B);

            float.TryParse(split_data[9], System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                out result.C);
            
            return result;
        }  

        /// <summary>
        /// The RasterPoint overload copies the six coordinates and ID line after line, appending to
        /// result without clearing it first.
        /// </summary>
        private static void ConvertListOfListsToList(
            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.RasterPoint>> raster,
            System.Collections.Generic.List<Trg0314.CoordPlus> result)
        {
            foreach (System.Collections.Generic.List<TrigerAlgorithm.RasterPoint> loop in raster)
            {
                foreach (TrigerAlgorithm.RasterPoint point in loop)
                {
                    result.Add(new Trg0314.CoordPlus()
                    {
                        X = point.X,
                        Y = point.Y,
                        Z = point.Z,
                        A = point.A,
                        B = point.B,
                        C = point.C,
                        ID = point.ID
                    });
                }
            }
        }

        /// <summary>
        /// The LANDALIAPoint overload writes the line number into ID.
        /// </summary>
        private static void ConvertListOfListsToList(
            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.LANDALIAPoint>> raster,
            System.Collections.Generic.List<Trg0314.CoordPlus> result)
        {
            foreach (System.Collections.Generic.List<TrigerAlgorithm.LANDALIAPoint> loop in raster)
            {
                foreach (TrigerAlgorithm.LANDALIAPoint point in loop)
                {
                    result.Add(new Trg0314.CoordPlus()
                    {
                        X = point.X,
                        Y = point.Y,
                        Z = point.Z,
                        A = point.A,
                        B = point.B,
                        C = point.C,
                        ID = point.LineNumber
                    });
                }
            }
        }

        /// <summary>
        /// The TriggerPoint overload writes the line number to ID and the point's own ID to
        /// ID_debug.
        /// </summary>
        private static void ConvertListOfListsToList(
            System.Collections.Generic.List<System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint>> raster,
            System.Collections.Generic.List<Trg0314.CoordPlus> result)
        {
            foreach (System.Collections.Generic.List<TrigerAlgorithm.TriggerPoint> loop in raster)
            {
                foreach (TrigerAlgorithm.TriggerPoint point in loop)
                {
                    result.Add(new Trg0314.CoordPlus()
                    {
                        X = point.X,
                        Y = point.Y,
                        Z = point.Z,
                        A = point.A,
                        B = point.B,
                        C = point.C,
                        ID = point.LineNumber,
                        ID_debug = point.ID
                    });
                }
            }
        }
    }

    /// <summary>
    /// Equality and hashing use NameShort only, so NameFull plays no part in duplicate checks.
    /// </summary>
    public class Item : System.IEquatable<Item>
    {
        public string NameShort { get; set; }
        public string NameFull { get; set; }

        public Item(string shortName, string fullName)
        {
            this.NameShort = shortName;
            this.NameFull = fullName;
        }

        public override string ToString()
        {
            return this.NameShort;
        }

        public bool Equals(Item other)
        {
            // string.Equals is ordinal and case-sensitive here, so a.src and A.src are different
            // items.
            return other.NameShort.Equals(NameShort);
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a subclass never equals an
            // Item.
            if (obj == null || GetType() != obj.GetType()) return false;
            Item other = (Item)obj;
            return other.NameShort.Equals(NameShort);
        }

        public override int GetHashCode()
        {
            // A null NameShort hashes to 0, keeping the hash consistent with equality by name.
            return this.NameShort == null ? 0 : this.NameShort.GetHashCode();
        }
    }
}
