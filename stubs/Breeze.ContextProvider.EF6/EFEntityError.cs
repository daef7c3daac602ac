// Stand-in for the Breeze.ContextProvider.EF6 package: an entity error that names the entity of an EntityInfo.
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Breeze.ContextProvider.EF6
{
    public class EFEntityError : EntityError
    {
        public EFEntityError(EntityInfo entityInfo, string errorName, string errorMessage, string propertyName)
        {
            if (entityInfo != null && entityInfo.Entity != null)
            {
                var type = ObjectContextTypeName(entityInfo.Entity);
                EntityTypeName = type;
                KeyValues = EFContextProvider.KeyValuesOf(entityInfo.Entity);
            }

            ErrorName = errorName;
            ErrorMessage = errorMessage;
            PropertyName = propertyName;
        }

        private static string ObjectContextTypeName(object entity)
        {
            return System.Data.Entity.Core.Objects.ObjectContext.GetObjectType(entity.GetType()).FullName;
        }
    }
}
