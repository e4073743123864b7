using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace AlveNix.Mellalio.Core.Communications
{
    [Serializable]
    public enum CommsTypeEnum
    {
        /// <summary>
        /// Values are explicit and 2 is skipped; renumbering changes every stored or sent value.
        /// </summary>
        control = 1,
        vnc = 3,
        vncclient = 4,
        cmd = 5,
        cmdclient = 6,
        rdp = 7,
        rdpclient = 8,
        relayclient = 9,
        relay = 10,
        screenshot = 11,
        services = 12
    }
}
