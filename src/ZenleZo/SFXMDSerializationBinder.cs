using System;
using System.Runtime.Serialization;

namespace ZenleZo {
    /// <summary>
    /// Binds the metadata type by its full name, whatever assembly the packer recorded, and
    /// refuses every other type.
    /// </summary>
    internal class SFXMDSerializationBinder : SerializationBinder {

        public override Type BindToType(string assemblyName, string typeName) {
            if(typeName == typeof(SelfExtractingArchiveMetaData).FullName)
                return typeof(SelfExtractingArchiveMetaData);

            throw new SerializationException("Type " + typeName + " is not allowed in the archive metadata");
        }
    }
}
