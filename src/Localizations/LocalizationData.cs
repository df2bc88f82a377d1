using System.Collections.Generic;
using ProtoBuf;

namespace Localizations
{
    /// <summary>
    /// One language's texts by id, as stored (LZF-compressed protobuf) in lang_CODE.bytes.
    /// </summary>
    [ProtoContract]
    public class LocalizationData
    {
        [ProtoMember(1)]
        public int Revision;
        [ProtoMember(2)]
        public string DataVersion;
        [ProtoMember(3)]
        public Dictionary<int, string> Entries = new Dictionary<int, string>();
    }
}
