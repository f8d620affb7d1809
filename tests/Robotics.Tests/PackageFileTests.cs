using System;
using System.IO;
using System.Text;
using FileOperations;
using Xunit;

namespace Robotics.Tests
{
    [Serializable]
    public class Sample
    {
        public string Name { get; set; } = "default";
        public int Count { get; set; }
    }

    public class PackageFileTests
    {
        [Fact]
        public void PackageReaderWriterWritesReadsSerializesDeletesAndExtractsParts()
        {
            using (var temp = new TempFolder())
            {
                var package = temp.File("test.pkg");
                PackageReaderWriter.CreatePackage(package);
                PackageReaderWriter.WriteStreamToPackage(package, new MemoryStream(Encoding.ASCII.GetBytes("LIN X 1")), "Raster", "Fine.src");
                PackageReaderWriter.SerializeToPackage(package, new Sample { Name = "probe", Count = 3 }, "Sample.xml");

                var sample = PackageReaderWriter.DeserializeFromPackage<Sample>(package, "Sample.xml");
                Assert.Equal("probe", sample.Name);
                Assert.Equal(3, sample.Count);
                PackageReaderWriter.DeletePart(package, "Sample.xml");
                Assert.Null(PackageReaderWriter.DeserializeFromPackage<Sample>(package, "Sample.xml"));

                // Reads last: a part read as a stream keeps the package open for reading.
                using (var stream = PackageReaderWriter.GetStreamFromPackage(package, false, "Raster", "Fine.src"))
                    Assert.Equal("LIN X 1", new StreamReader(stream).ReadToEnd());
                var extracted = PackageReaderWriter.LoadFileFromPackageToTempFile(package, "Raster", "Fine.src");
                Assert.Equal("LIN X 1", File.ReadAllText(extracted));
                File.Delete(extracted);
            }
        }

        [Fact]
        public void SerializerHelperRoundTripsXmlAndBinary()
        {
            using (var temp = new TempFolder())
            {
                foreach (var binary in new[] { false, true })
                {
                    var path = temp.File("sample" + binary);
                    SerializerHelper<Sample>.Serialize(path, new Sample { Name = "probe", Count = 7 }, binary);
                    var read = SerializerHelper<Sample>.DeSerialize(path, binary);
                    Assert.Equal("probe", read.Name);
                    Assert.Equal(7, read.Count);
                }
            }
        }

        [Fact]
        public void ValidationAgainstASchemaThatFailsGivesNull()
        {
            using (var temp = new TempFolder())
            {
                var xml = temp.File("sample.xml");
                var xsd = temp.File("sample.xsd");
                SerializerHelper<Sample>.Serialize(xml, new Sample { Name = "probe", Count = 7 });
                File.WriteAllText(xsd, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Sample\">"
                    + "<xs:complexType><xs:sequence><xs:element name=\"Name\" type=\"xs:string\"/><xs:element name=\"Count\" type=\"xs:{0}\"/>"
                    + "</xs:sequence></xs:complexType></xs:element></xs:schema>");

                File.WriteAllText(xsd, File.ReadAllText(xsd).Replace("{0}", "int"));
                Assert.Equal(7, SerializerHelper<Sample>.DeSerializeAndValidate(xml, xsd, EDeserializeErrorAction.ThrowException).Count);
                File.WriteAllText(xsd, File.ReadAllText(xsd).Replace("xs:int", "xs:date"));
                Assert.Null(SerializerHelper<Sample>.DeSerializeAndValidate(xml, xsd, EDeserializeErrorAction.ThrowException));
            }
        }

        [Fact]
        public void EachErrorActionOnABrokenFile()
        {
            using (var temp = new TempFolder())
            {
                var path = temp.File("broken.xml");
                Action breakFile = () => File.WriteAllText(path, "<Sample><Name>");

                breakFile();
                Assert.Equal("default", SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.RecreateDefaultFile).Name);
                Assert.Equal("default", SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.ThrowException).Name);

                breakFile();
                SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.DeleteProblemFile);
                Assert.False(File.Exists(path));

                breakFile();
                Assert.ThrowsAny<InvalidOperationException>(() => SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.ThrowException));
                Assert.Equal("default", SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.IgnoreError).Name);
                Assert.Equal("<Sample><Name>", File.ReadAllText(path));
            }
        }
    }
}
