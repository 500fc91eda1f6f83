namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.Serialization;
    using Pelvitia.MyCloudBoard.Device.Desktop.Common;

    /// <summary>
    /// This class is an abstract class that implements functions for DataContract serialization and INotifyPropertyChanged.
    /// </summary>
    [DataContract]
    abstract public class AbstractData : INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set specified variable and notify of property change.
        /// </summary>
        /// <typeparam name="T">Variable type.</typeparam>
        /// <param name="storage">Target variable.</param>
        /// <param name="value">Stored value.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Always true.</returns>
        protected bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            // When no name is given, it comes from the calling method, so a property setter yields
            // "set_X". The "set_" prefix is stripped later, in OnPropertyChanged.
            if (null == propertyName)
            {
                StackFrame callerFrame = Utility.GetCallerStackFrame();
                propertyName = callerFrame.GetMethod().Name;
            }

            // The value is stored and the event raised even when it equals the old one, so the
            // return value is always true.
            storage = value;
            this.OnPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Notify of property change.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged(string propertyName = null)
        {
            if (null == propertyName)
            {
                StackFrame callerFrame = Utility.GetCallerStackFrame();
                propertyName = callerFrame.GetMethod().Name;
            }

            // Only accessor prefixes are removed, e.g. "set_Title" becomes "Title". Other method
            // names pass through unchanged.
            if (propertyName.StartsWith("set_") || propertyName.StartsWith("get_"))
            {
                propertyName = propertyName.Substring(4, propertyName.Length - 4);
            }

            // Copy the handler once so a handler removed between the check and the call cannot
            // leave it null.
            var changed = this.PropertyChanged;

            if (null != changed)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Return an instance of the deep copy of the own class object in the argument type.
        /// </summary>
        /// <param name="type">The type of return value.</param>
        /// <returns>Object of class specified in arguments.</returns>
        protected object DeepCopy(Type type)
        {
            // Only data contract members of this object are copied. The result is a new instance
            // of the given type.
            DataContractSerializer serializer = new DataContractSerializer(type);      

            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, this);
            // Rewind so ReadObject starts from the beginning of what was written.
            stream.Seek(0, SeekOrigin.Begin);
            object copyObj = serializer.ReadObject(stream);

            return copyObj;
        }

        /// <summary>
        /// Serialize the data to file.
        /// </summary>
        /// <param name="outFile">Output destination file.</param>
        /// <param name="serialType">Serialization type.</param>
        /// <param name="data">Data to be serialized.</param>
        protected static void SerializeAsync(StorageFile outFile, Type serialType, object data)
        {
            MemoryStream buffer = new MemoryStream();
            DataContractSerializer serializer = new DataContractSerializer(serialType);

            // Serialize into memory first, so the file is opened only after serialization has
            // succeeded.
            serializer.WriteObject(buffer, data);

            using (var stream = outFile.OpenStreamForWriteAsync())
            {
                buffer.Seek(0, SeekOrigin.Begin);
                buffer.CopyTo(stream);
                stream.Flush();
            }
        }

        /// <summary>
        /// Deserialize the file to data.
        /// </summary>
        /// <param name="inFile">input source file.</param>
        /// <param name="serialType">Serialization type.</param>
        /// <returns>Deserialized data.</returns>
        protected static object DeserializeAsync(StorageFile inFile, Type serialType)
        {
            Object data = null;

            // Any failure, such as a missing file or unreadable content, gives null.
            try
            {
                using (var inStream = inFile.OpenSequentialReadAsync())
                {
                    DataContractSerializer serializer = new DataContractSerializer(serialType);
                    data = serializer.ReadObject(inStream.AsStreamForRead());
                }
            }
            catch
            {
                // No file found or I/O error.
            }

            return data;
        }
    }
}
