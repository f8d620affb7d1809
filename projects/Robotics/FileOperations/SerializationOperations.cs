/*
 * Reads and writes objects of one class type as XML or binary, to files or streams, with an
 * optional XSD validation pass before XML is read. Path-based reads catch every failure and apply
 * an EDeserializeErrorAction: delete the file, rethrow, rewrite the file with a default instance,
 * or do nothing. Every action except rethrowing then returns a fresh default instance. Binary
 * reads go through a binder that admits only TData and the types reachable from its serializable
 * fields, so a stream naming any other type is rejected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace FileOperations
{
    /// <summary>
    /// Chooses what DeSerialize does after a failed read. Every value except ThrowException still
    /// ends with a new default instance being returned.
    /// </summary>
    public enum EDeserializeErrorAction
    {
       /// <summary>
       /// Has no case in the switch, so only the trace warnings are written.
       /// </summary>
       IgnoreError,
       DeleteProblemFile,
       ThrowException,
       /// <summary>
       /// The replacement file is written as XML, even when the failed read was binary.
       /// </summary>
       RecreateDefaultFile,
    }

    //! Хелпер для десериализации
    public static class SerializerHelper<TData> where TData: class, new()
    {
        //! deserializes serialized file and validates it with .xsd file
        public static TData DeSerializeAndValidate(string xmlPath, string schemataPath, EDeserializeErrorAction errorAction)
        {
            // Validation reads the whole document before any deserialization. Schema errors make
            // this method return null, unlike DeSerialize, which falls back to a new instance.
            try
            {
                Exception firstException = null;
                var settings = new System.Xml.XmlReaderSettings();
                settings.CloseInput = true;
                // Warnings are only traced. For errors, only the first exception is kept, and
                // reading continues to the end of the document.
                settings.ValidationEventHandler += (sender, args) =>
                                                {
                                                    if (args.Severity == XmlSeverityType.Warning)
                                                    {
                                                        Trace.WriteLine(args.Message);
                                                    }
                                                    else
                                                    {
                                                        if (firstException == null)
                                                        firstException = args.Exception;

                                                        Trace.WriteLine(String.Format("Deserializing of file '{0}' caused non-critical exception: {1}", xmlPath, firstException.ToString()));
                                                    }
                                                };
                settings.ValidationType = System.Xml.ValidationType.Schema;
                // A null namespace makes the schema set take the target namespace from the .xsd
                // file itself.
                settings.Schemas.Add(null, schemataPath); 
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(xmlPath, settings))
                {
                    while (reader.Read()) ;  //NB! Validation and non-critical exceptions-trapping call happen right here
                }

                if (firstException != null)
                    return null;
            }
            catch (Exception exception)
            {
                // Malformed XML, an unreadable file or a bad schema end up here and also give
                // null, whatever errorAction is.
                Trace.TraceError(exception.ToString());
                return null;
            }

            // Validation passed, so the file is read again, this time as XML with the caller's
            // error action.
            return DeSerialize(xmlPath, errorAction, false);
        }

        //! Extracts the object from the path. On any exception, acts according to errorAction and returns a default instance (or rethrows for ThrowException).
        public static TData DeSerialize(string path, EDeserializeErrorAction errorAction, bool isBinarySerializing = false)
        {
            // Both opening the file and deserializing it happen inside the try, so a missing file
            // and bad content are handled by the same switch.
            try
            {
                using (Stream stream = File.OpenRead(path))
                {
                    return Deserialize(stream, isBinarySerializing);
                }
            }
            catch (Exception exception)
            {
                Trace.TraceWarning("I/O exception during deserialization of XML-file \"{0}\"", path);
                Trace.TraceWarning(exception.ToString());
                switch (errorAction)
                {
                    case EDeserializeErrorAction.DeleteProblemFile: 
                        try
                        {
                            Trace.WriteLine("Removing problem file");
                            File.Delete(path);
                        }
                        catch (Exception deleteException)
                        {
                            Trace.TraceWarning("Cannot delete problem file \"{0}\", exception {1}", path, deleteException);
                        }
                        break;
                    // Rethrows the original exception; every other action falls through to
                    // returning a default instance.
                    case EDeserializeErrorAction.ThrowException: throw;
                    case EDeserializeErrorAction.RecreateDefaultFile:
                        try
                        {
                            Trace.WriteLine("Recreating problem file with default parameters");
                            // Serialize rethrows its own failures, so this catch keeps a failed
                            // rewrite from escaping.
                            Serialize(path, new TData(), false);
                        }
                        catch (Exception)
                        {
                            Trace.TraceWarning("Cannot recreate problem file \"{0}\"", path);
                        }
                        break;
                };
                return new TData();
            }
        }

        /// <summary>
        /// Reads one object from the stream's current position and leaves the stream open. A null
        /// result becomes a new TData, while a root object of another allowed type fails the cast
        /// with InvalidCastException.
        /// </summary>
        public static TData Deserialize(Stream stream, bool isBinarySerializing = false)
        {
            object retVal = null;

            if (isBinarySerializing)
            {
                // The binder limits the types the formatter may instantiate to those collected
                // from TData.
                var deserializer = new BinaryFormatter { Binder = new TDataBinder() };
                retVal = deserializer.Deserialize(stream);
            }
            else
            {
                var serializer = new XmlSerializer(typeof(TData));
                retVal = serializer.Deserialize(stream);
            }

            return retVal == null ? new TData() : ((TData)retVal);
        }

        //! Extracts the object from the path. Any exception is ignored and a default instance is returned.
        public static TData DeSerialize(string path, bool isBinarySerializing = false)
        {
            return DeSerialize(path, EDeserializeErrorAction.IgnoreError, isBinarySerializing);
        }

        //! Creates a file at the given path and opens a stream to serialize the view-model
        public static void Serialize(string path, object obj, bool isBinarySerializing = false)
        {
            try
            {
                // FileMode.Create replaces any existing file at path.
                using (Stream stream = File.Open(path, FileMode.Create, FileAccess.Write))
                {
                    Serialize(stream, obj, isBinarySerializing);
                }
            }
            catch(Exception exception)
            {
                Trace.TraceWarning(exception.ToString());
                throw;
            }
        }

        /// <summary>
        /// Checks its arguments before writing anything and leaves the stream open. The XML branch
        /// builds its serializer from TData rather than from obj's runtime type, while the binary
        /// branch has no binder.
        /// </summary>
        public static void Serialize(Stream streamToSerialize, object obj, bool isBinarySerializing = false)
        {
            if (obj == null)
                throw new InvalidDataException(String.Format("SerializerHelper<{0}>: unable to serialize NULL", typeof(TData)));

            if (streamToSerialize == null || !streamToSerialize.CanWrite)
                throw new InvalidOperationException("Serializing: given stream is NULL or could not be written!");

            if (isBinarySerializing)
            {
                var bFormatter = new BinaryFormatter();
                bFormatter.Serialize(streamToSerialize, obj);
            }
            else
            {
                var xmlSerializer = new XmlSerializer(typeof(TData));
                xmlSerializer.Serialize(streamToSerialize, obj);
            }
        }

        //! Lets the binary formatter create only TData and the types of its serialized fields
        private sealed class TDataBinder : SerializationBinder
        {
            /// <summary>
            /// Filled once in the constructor. The set also serves as the visited list, which stops
            /// the recursion on self-referencing types.
            /// </summary>
            private readonly HashSet<Type> _allowedTypes = new HashSet<Type>();

            public TDataBinder()
            {
                AddType(typeof(TData));
            }

            /// <summary>
            /// Walks the type graph: array element types, generic arguments, and the declared
            /// instance fields of the type and each base class, skipping [NonSerialized] fields.
            /// For example, a TData with a List&lt;int&gt; field adds List&lt;int&gt;, then int,
            /// then the types of List&lt;int&gt;'s own fields.
            /// </summary>
            private void AddType(Type type)
            {
                if (!_allowedTypes.Add(type))
                    return;
                if (type.HasElementType)
                    AddType(type.GetElementType());
                foreach (var argument in type.GetGenericArguments())
                    AddType(argument);
                for (var declaring = type; declaring != null; declaring = declaring.BaseType)
                    foreach (var field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsNotSerialized)
                            AddType(field.FieldType);
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matches on the full type name and the simple assembly name only, ignoring the
                // version, culture and public key in assemblyName.
                var assembly = new AssemblyName(assemblyName).Name;
                var type = _allowedTypes.FirstOrDefault(t => t.FullName == typeName && t.Assembly.GetName().Name == assembly);
                // Any type not in the set aborts the whole deserialization with a
                // SerializationException.
                if (type == null)
                    throw new SerializationException(String.Format("SerializerHelper<{0}>: type '{1}' is not expected", typeof(TData), typeName));
                return type;
            }
        }
    }
}
