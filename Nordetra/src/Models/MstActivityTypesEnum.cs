/*
 * Activity types with explicit numbers that skip 6 to 11, going from RevokedRoleFromTheUser = 5
 * straight to InActivatedUser = 12.
 */
namespace Nordetra.Models
{
    public enum MstActivityTypesEnum
    {
        UserLoggedIn = 1,

        CreatedUser = 2,
        UpdatedProperty = 3,
        GrantedRoleToTheUser = 4,
        RevokedRoleFromTheUser = 5,
        InActivatedUser = 12,
        ActivatedUser = 13,
        ResetPasswordOfTheUser = 14,
        ResetPassword = 15

    }
}
