using System;
using System.IO;
using ProtoBuf.Meta;

/// <summary>
/// Reads the protobuf language files with protobuf-net's runtime model.
/// </summary>
public class LocalizationUpdateSerializer
{
    readonly RuntimeTypeModel model = RuntimeTypeModel.Create();

    public event TypeFormatEventHandler DynamicTypeFormatting
    {
        add { model.DynamicTypeFormatting += value; }
        remove { model.DynamicTypeFormatting -= value; }
    }

    public object Deserialize(Stream source, object value, Type type)
    {
        return model.Deserialize(source, value, type);
    }
}
