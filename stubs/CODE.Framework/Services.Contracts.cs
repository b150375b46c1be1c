// Stand-in for CODE.Framework.Services.Contracts (not served here): only the REST attribute the contracts carry.
using System;

namespace CODE.Framework.Services.Contracts
{
    public enum RestMethods
    {
        Post
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RestAttribute : Attribute
    {
        public RestMethods Method { get; set; } = RestMethods.Post;
    }
}
