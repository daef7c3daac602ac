/*
 * Each member's number is the length it carries, so String255 is 255 and IdentityFrameworkId is
 * 128.
 */
namespace Nordetra.Models
{
    public enum StringSizes
    {
        String5 = 5,
        String20 = 20,
        String50 = 50,
        String100 = 100,
        IdentityFrameworkId = 128,
        String200 = 200,
        String255 = 255,
        String256 = 256,
        String500 = 500,
        String2000 = 2000
    }
}
