/*
 * User kinds run from BuiltIn = 0, the default, to DataExtractor = 6, each written out.
 */
namespace Nordetra.Models
{
    public enum UserKindsEnum
    {
        BuiltIn = 0,
        SystemAdministrator = 1,

        CompanyAdministrator = 2,

        User = 3,

        InActive = 4,

        Auditor = 5,

        DataExtractor =6
    }
}
