/*
 * Reads robot positions from a text capture, where each line holds one Rob XML fragment. Returns a
 * list holding a single inner list of all positions, in file order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace TrigerAlgorithm {
    public static class PCAPNGReader {
        public static List<List<LANDALIAPoint>> ReadFile(string fileName) {
            try {
                string str;

                List<List<LANDALIAPoint>> planes = null;
                using (StreamReader sr = new StreamReader(fileName)) {
                    // The pattern is greedy, so it captures from the first '<Rob Type=' to the
                    // last 'Rob>' on the line.
                    Regex regex = new Regex(@"(<Rob Type=.+Rob>)");
                    Match m;
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Fragment conformance lets the reader accept the captured snippet without a
                    // full document.
                    settings.ConformanceLevel = ConformanceLevel.Fragment;

                    planes = new List<List<LANDALIAPoint>>();
                    System.Xml.XPath.XPathNavigator navig;
                    List<LANDALIAPoint> rasterPoints = new List<LANDALIAPoint>();

                    while ((str = sr.ReadLine()) != null) {
                        m = regex.Match(str);

                        if (m.Groups.Count == 2) {
                            System.Xml.XPath.XPathDocument doc
                                    = new System.Xml.XPath.XPathDocument(XmlReader.Create(new StringReader(m.Groups[1].Value), settings));
                            navig = doc.CreateNavigator();

							LANDALIAPoint rasterPoint = new LANDALIAPoint();
                            // Values are parsed with the invariant culture, so a dot is the
                            // decimal separator. PX to PC fill position and orientation, and SL
                            // fills the line number that CheckRasterIndex later compares.
                            rasterPoint.X = float.Parse(navig.SelectSingleNode("/Rob/PX").ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            rasterPoint.Y = float.Parse(navig.SelectSingleNode("/Rob/PY").ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            rasterPoint.Z = float.Parse(navig.SelectSingleNode("/Rob/PZ").ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            rasterPoint.A = float.Parse(navig.SelectSingleNode("/Rob/PA").ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            rasterPoint.B = float.Parse(navig.SelectSingleNode("/Rob/PB").ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            rasterPoint.C = float.Parse(navig.SelectSingleNode("/Rob/PC").ToString(), System.Globalization.CultureInfo.InvariantCulture);
							rasterPoint.LineNumber = int.Parse(navig.SelectSingleNode("/Rob/SL").ToString(), System.Globalization.CultureInfo.InvariantCulture);
							rasterPoints.Add(rasterPoint);
                        }
                    }

                    // Positions are not split by line number here; every position goes into this
                    // one list.
                    planes.Add(rasterPoints);
                }

                return planes;
            } catch (Exception) {
                throw;
            }
        }
    }
}
