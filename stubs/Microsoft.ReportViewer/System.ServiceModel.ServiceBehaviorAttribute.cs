// Stand-in for System.ServiceModel.ServiceBehaviorAttribute (server-side WCF is not served here): carries the Namespace only.
using System;

namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public string Namespace { get; set; }
    }
}
