/*
 * Stores and retrieves named parts inside an Open Packaging Conventions package file as raw
 * streams, copied files or XML-serialized objects. Each public method opens the package by path
 * and works on one part, addressed by path segments joined into a part URI. Most of them close the
 * package before returning, but GetStreamFromPackage hands the open package to a
 * PackagePartStream, so the package stays open until the caller disposes that stream. Write
 * operations open the package exclusively and create the file if it is missing. Read operations
 * need an existing package and report a missing part as null or a trace warning rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;

namespace FileOperations
{
    //! Класс для доступа к хранилищу "пакет"
    public static class PackageReaderWriter
    {
        #region Private methods

        /// <summary>
        /// Opens the package in one of two modes. For writing, the file is created when absent and
        /// locked against any other opener. For reading, the file must already exist and other
        /// readers may share it. The caller owns the returned package and must close or dispose it.
        /// </summary>
        private static Package GetPackage(string packagePath, bool writePermissionsRequired = false)
        {
            if (writePermissionsRequired)
                return Package.Open(packagePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

            return Package.Open(packagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Joins the segments into a relative part URI with a leading slash, so {"Data",
        /// "settings.xml"} gives "/Data/settings.xml". A null array is only traced and yields "/",
        /// and so does an empty array.
        /// </summary>
        private static Uri GetPackagePartURI(params string[] partNames)
        {
            string part = String.Empty;
            if (partNames == null)
                Trace.TraceWarning("PackageReaderWriter: !!! Attempt to get package part with empty name !!!");
            else
                part = String.Join("/", partNames);

            return new Uri("/" + part, UriKind.Relative);
        }

        /// <summary>
        /// Returns the existing part at the joined path. If the part is absent and doCreateIfNull
        /// is set, it creates the part uncompressed; otherwise it returns null.
        /// </summary>
        private static PackagePart GetPartFromPackage(Package package, bool doCreateIfNull = false, params string[] partPath)
        {
            var partURI = GetPackagePartURI(partPath);

            PackagePart part = null;
            if (package.PartExists(partURI))
            {
                part = package.GetPart(partURI);
            }
            else if (doCreateIfNull)
            {
                // lastPart stays empty for a null or empty path, so the Replace call below always
                // has a non-null string.
                string lastPart = String.Empty;
                if (partPath != null)
                    if (partPath.Length > 0)
                        lastPart = partPath.LastOrDefault();
                package.CreatePart(partURI, Path.GetExtension(lastPart.Replace(".", "")), CompressionOption.NotCompressed);
                part = package.GetPart(partURI);
            }

            return part;
        }

        /// <summary>
        /// Returns null when the part is missing and creation was not requested. The returned
        /// stream belongs to the package and is usable only while the package stays open.
        /// </summary>
        private static Stream GetStreamFromPackage(Package package, bool doCreateNewIfNull = false, params string[] partPath)
        {
            var part = GetPartFromPackage(package, doCreateNewIfNull, partPath);
            if(part!= null)
                return part.GetStream();

            return null;
        }

        private static void WriteStreamToPackage(Package package, Stream stream, params string[] partPath)
        {
            if (stream != null)
            {
                var streamOut = GetStreamFromPackage(package, true, partPath);
                // Truncates the part first, so shorter new content does not leave a tail of the
                // previous content behind.
                streamOut.SetLength(0);
                // Copies from the source's current position to its end.
                CopyStream(stream, streamOut);
            }
        }

        /// <summary>
        /// If either stream is null, the problem is traced and the copy is skipped without an
        /// exception.
        /// </summary>
        private static void CopyStream(Stream input, Stream output)
        {
            if (input == null)
            {
                Trace.TraceWarning("PackageReaderWriter.CopyStream: input stream is NULL");
                return;
            }

            if (output == null)
            {
                Trace.TraceWarning("PackageReaderWriter.CopyStream: output stream is NULL");
                return;
            }

            input.CopyTo(output);
        }

        /// <summary>
        /// Writes objToSerialize as XML using TType's serializer. The finally block closes the
        /// stream even when serialization throws, so callers must not use the stream afterwards.
        /// </summary>
        private static void SerializeToStream<TType>(Stream stream, TType objToSerialize)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TType));
            try
            {
                serializer.Serialize(stream, objToSerialize);
            }
            finally
            {
                stream.Close();
            }
        }

        //! Extracts an object from the stream. If the stream is null or cannot be deserialized, the default value is returned.
        private static TType DeserializeFromStream<TType>(Stream stream) where TType : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TType));
            // Callers therefore cannot tell a missing part from malformed XML, because both come
            // back as null.
            TType obj = default(TType);

            if (stream != null)
            {
                try
                {
                    obj = (TType)serializer.Deserialize(stream);
                }
                catch
                {
                }
            }

            return obj;
        }

        //! Stream of a package part that closes its package when it is closed
        private class PackagePartStream : Stream
        {
            /// <summary>
            /// Held only so that disposing this stream also closes the package that
            /// GetStreamFromPackage opened and left open.
            /// </summary>
            private readonly Package _package;
            private readonly Stream _partStream;

            public PackagePartStream(Package package, Stream partStream)
            {
                _package = package;
                _partStream = partStream;
            }

            /// <summary>
            /// Every stream member forwards to the part stream; only disposal adds behaviour.
            /// </summary>
            public override bool CanRead { get { return _partStream.CanRead; } }
            public override bool CanSeek { get { return _partStream.CanSeek; } }
            public override bool CanWrite { get { return _partStream.CanWrite; } }
            public override long Length { get { return _partStream.Length; } }
            public override long Position { get { return _partStream.Position; } set { _partStream.Position = value; } }
            public override void Flush() { _partStream.Flush(); }
            public override int Read(byte[] buffer, int offset, int count) { return _partStream.Read(buffer, offset, count); }
            public override long Seek(long offset, SeekOrigin origin) { return _partStream.Seek(offset, origin); }
            public override void SetLength(long value) { _partStream.SetLength(value); }
            public override void Write(byte[] buffer, int offset, int count) { _partStream.Write(buffer, offset, count); }

            /// <summary>
            /// Disposes the part stream before closing the package, so the part is released while
            /// its owning package is still open.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _partStream.Dispose();
                    _package.Close();
                }
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Public methods


        /// <summary>
        /// Opening in write mode creates the package file when it is absent; the empty using block
        /// then simply closes it again.
        /// </summary>
        public static void CreatePackage(string packagePath)
        {
            using(var package = GetPackage(packagePath, true))
            {
            }
        }

        /// <summary>
        /// Opens the package for writing, so a missing package file is created, and a missing part
        /// is silently ignored.
        /// </summary>
        public static void DeletePart(string packagePath, params string[] partPath)
        {
            using (var package = GetPackage(packagePath, true))
            {
                var partURI = GetPackagePartURI(partPath);
                if (package.PartExists(partURI))
                    package.DeletePart(partURI);
            }
        }

        /// <summary>
        /// The single flag both grants write access and allows the part to be created when absent.
        /// When a part stream is obtained, it is wrapped so the package stays open until the caller
        /// disposes the result.
        /// </summary>
        public static Stream GetStreamFromPackage(string packagePath, bool writePermissionRequired = false, params string[] partPath)
        {
            var package = GetPackage(packagePath, writePermissionRequired);
            var stream = GetStreamFromPackage(package, writePermissionRequired, partPath);
            // Ownership of the package passes to the wrapper. On the null path below, the package
            // is closed directly because nothing else would close it.
            if (stream != null)
                return new PackagePartStream(package, stream);

            package.Close();
            return null;
        }

        /// <summary>
        /// Replaces the part's content with the rest of the given stream, creating the package and
        /// part as needed. A null stream leaves the part untouched.
        /// </summary>
        public static void WriteStreamToPackage(string packagePath, Stream stream, params string[] partPath)
        {
            using (var package = GetPackage(packagePath, true))
            {
                WriteStreamToPackage(package, stream, partPath);
            }
        }

        /// <summary>
        /// Opens the package without write access, so a missing package file throws while a missing
        /// part returns null. Exceptions are traced and rethrown unchanged.
        /// </summary>
        public static TType DeserializeFromPackage<TType>(string packagePath, params string[] partPath) where TType : class
        {
            try
            {
                //deserializing
                using (var package = GetPackage(packagePath))
                {
                    var stream = GetStreamFromPackage(package, false, partPath);
                    return DeserializeFromStream<TType>(stream);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PackageReaderWriter.Serialize caused an exception " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates the package and part if needed, truncates the part and writes data as XML of
        /// type TType. SerializeToStream closes the part stream before the package is disposed.
        /// </summary>
        public static void SerializeToPackage<TType>(string packagePath, TType data, params string[] partPath)
        {
            try
            {
                //Serialising in and closing the package
                using (var package = GetPackage(packagePath, true))
                {
                    var stream = GetStreamFromPackage(package, true, partPath);

                    if (stream != null)
                    {
                        stream.SetLength(0);
                        SerializeToStream(stream, data);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PackageReaderWriter.Serialize caused an exception " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// A missing source file is only traced here. File.OpenRead then throws, so nothing is
        /// written to the package.
        /// </summary>
        public static void SaveFileToPackage(string packagePath, string fileToSave, params string[] partPath)
        {
            if (!File.Exists(fileToSave))
                Trace.TraceWarning("PackageReaderWriter.SaveFileToPackage(), file '{0}' doen't exist", fileToSave);

            using (var file = File.OpenRead(fileToSave))
                WriteStreamToPackage(packagePath, file, partPath);
        }

        /// <summary>
        /// Writes the part to outputFilePath, replacing any existing file. A missing part only
        /// produces a warning and returns without creating the output file. Failures are traced
        /// with the joined path segments and rethrown.
        /// </summary>
        public static void LoadFileFromPackage(string packagePath, string outputFilePath, params string[] partPath)
        {
            try
            {
                // Disposing the wrapper stream also closes the package it holds.
                using (var stream = GetStreamFromPackage(packagePath, false, partPath))
                {
                    if (stream == null)
                    {
                        Trace.TraceWarning("PackageReaderWriter.LoadFileFromPackage: cannot load file from package '{0}'/'{1}'", packagePath, String.Join("/", partPath));
                        return;
                    }
                    using (var file = File.Create(outputFilePath))
                        CopyStream(stream, file);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PackageReaderWriter.LoadFileFromPackage({0},{1},{2}): error occured: {3}", packagePath, String.Join("/", partPath), outputFilePath, e.Message);
                throw e;
            }
        }

        public static string LoadFileFromPackageToTempFile(string packagePath, params string[] partPath)
        {

            // Path.GetTempFileName creates an empty file, which LoadFileFromPackage then
            // overwrites. If the part is missing, that load returns quietly, so the path of the
            // still-empty file is returned. Nothing here deletes the file, on success or failure.
            var tempFilePath = Path.GetTempFileName();

            try
            {
                LoadFileFromPackage(packagePath, tempFilePath, partPath);
                return tempFilePath;
            }
            catch (Exception e)
            {
                Trace.TraceWarning("PackageReaderWriter.LoadFileFromPackage({0},{1},{2}): error occured: {3}", packagePath, partPath, tempFilePath, e.Message);
                throw e;
            }
        }

        #endregion
    }
}
