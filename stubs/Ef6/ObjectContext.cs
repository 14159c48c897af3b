// Stand-in for EF6's System.Data.Entity.Core.Objects.ObjectContext.GetObjectType, which .NET 10 lacks:
// the entity type behind a lazy-loading proxy type.
using System;

namespace System.Data.Entity.Core.Objects
{
    public static class ObjectContext
    {
        public static Type GetObjectType(Type type)
        {
            return type != null && type.Namespace == "Castle.Proxies" ? type.BaseType : type;
        }
    }
}
