/*
 * Serializable record of one audited value; only this assembly can create it or set its property,
 * object and namespace names.
 */
using System;

namespace AlveNix.Mellalio.Core.Agent
{
    [Serializable]
    public class AuditFieldValue
    {
        internal AuditFieldValue() { }
        public string Value { get; set; }
        public string InstanceName { get; set; }
        public string PropertyName { get; internal set; }
        public string ObjectName { get; internal set; }
        public string Namespace { get; internal set; }
    }
}
