/*
 * Checks FileOperations on files inside a TempFolder. PackageReaderWriter keeps parts in a package
 * file, addressed by path segments and a name. It serialises objects into parts, deletes them and
 * extracts them. SerializerHelper writes XML or binary files, validates XML against a schema, and
 * follows an EDeserializeErrorAction when a file is broken. The default Name of Sample, "default",
 * shows when a fresh object came back instead of the contents of the file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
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
                // The package is created first; a part is then named by its folders followed by
                // its file name, here Raster then Fine.src.
                PackageReaderWriter.CreatePackage(package);
                PackageReaderWriter.WriteStreamToPackage(package, new MemoryStream(Encoding.ASCII.GetBytes("LIN X 1")), "Raster", "Fine.src");
                PackageReaderWriter.SerializeToPackage(package, new Sample { Name = "probe", Count = 3 }, "Sample.xml");

                var sample = PackageReaderWriter.DeserializeFromPackage<Sample>(package, "Sample.xml");
                Assert.Equal("probe", sample.Name);
                Assert.Equal(3, sample.Count);
                PackageReaderWriter.DeletePart(package, "Sample.xml");
                // A missing part gives null, not an exception.
                Assert.Null(PackageReaderWriter.DeserializeFromPackage<Sample>(package, "Sample.xml"));
                // Serialising with object as the type argument fails, even though the instance is
                // a Sample.
                Assert.Throws<InvalidOperationException>(() => PackageReaderWriter.SerializeToPackage<object>(package, new Sample(), "Other.xml"));

                using (var stream = PackageReaderWriter.GetStreamFromPackage(package, false, "Raster", "Fine.src"))
                    Assert.Equal("LIN X 1", new StreamReader(stream).ReadToEnd());
                // The part is copied to a temporary file whose path is returned, and the caller
                // deletes it.
                var extracted = PackageReaderWriter.LoadFileFromPackageToTempFile(package, "Raster", "Fine.src");
                Assert.Equal("LIN X 1", File.ReadAllText(extracted));
                File.Delete(extracted);
                // Closing a part's stream closes its package, so it can be written again.
                PackageReaderWriter.DeletePart(package, "Raster", "Fine.src");
                // After the part is deleted, asking for its stream gives null.
                Assert.Null(PackageReaderWriter.GetStreamFromPackage(package, false, "Raster", "Fine.src"));
            }
        }

        [Fact]
        public void SerializerHelperRoundTripsXmlAndBinary()
        {
            using (var temp = new TempFolder())
            {
                foreach (var binary in new[] { false, true })
                {
                    // The file names differ per format, sampleFalse and sampleTrue, so each round
                    // trip reads its own file.
                    var path = temp.File("sample" + binary);
                    SerializerHelper<Sample>.Serialize(path, new Sample { Name = "probe", Count = 7 }, binary);
                    var read = SerializerHelper<Sample>.DeSerialize(path, binary);
                    Assert.Equal("probe", read.Name);
                    Assert.Equal(7, read.Count);
                }
                var other = temp.File("version");
                SerializerHelper<Version>.Serialize(other, new Version(1, 2), true);
                // A binary file holding a Version, read as a Sample, throws under ThrowException.
                Assert.Throws<SerializationException>(() => SerializerHelper<Sample>.DeSerialize(other, EDeserializeErrorAction.ThrowException, true));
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
                // The schema leaves the type of Count as {0}, which the replacements below fill
                // in.
                File.WriteAllText(xsd, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Sample\">"
                    + "<xs:complexType><xs:sequence><xs:element name=\"Name\" type=\"xs:string\"/><xs:element name=\"Count\" type=\"xs:{0}\"/>"
                    + "</xs:sequence></xs:complexType></xs:element></xs:schema>");

                File.WriteAllText(xsd, File.ReadAllText(xsd).Replace("{0}", "int"));
                Assert.Equal(7, SerializerHelper<Sample>.DeSerializeAndValidate(xml, xsd, EDeserializeErrorAction.ThrowException).Count);
                File.WriteAllText(xsd, File.ReadAllText(xsd).Replace("xs:int", "xs:date"));
                // A Count of 7 is no xs:date, and the failed validation gives null even under
                // ThrowException.
                Assert.Null(SerializerHelper<Sample>.DeSerializeAndValidate(xml, xsd, EDeserializeErrorAction.ThrowException));
                File.WriteAllText(xsd, File.ReadAllText(xsd).Replace("xs:date", "xs:string"));
                // The schema now accepts "seven", but turning it into the int Count fails, and
                // that error is thrown.
                File.WriteAllText(xml, File.ReadAllText(xml).Replace(">7<", ">seven<"));
                Assert.ThrowsAny<InvalidOperationException>(() => SerializerHelper<Sample>.DeSerializeAndValidate(xml, xsd, EDeserializeErrorAction.ThrowException));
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
                // RecreateDefaultFile returns a default Sample and writes it over the broken file.
                // The next read with ThrowException therefore succeeds and also gives "default".
                Assert.Equal("default", SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.RecreateDefaultFile).Name);
                Assert.Equal("default", SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.ThrowException).Name);

                breakFile();
                // DeleteProblemFile removes the file that failed to read.
                SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.DeleteProblemFile);
                Assert.False(File.Exists(path));

                breakFile();
                Assert.ThrowsAny<InvalidOperationException>(() => SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.ThrowException));
                // IgnoreError returns a default Sample and leaves the broken text untouched.
                Assert.Equal("default", SerializerHelper<Sample>.DeSerialize(path, EDeserializeErrorAction.IgnoreError).Name);
                Assert.Equal("<Sample><Name>", File.ReadAllText(path));
            }
        }
    }
}
