/*
 * Compile-time constants shared by the app: a backslash-separated relative image folder and two
 * result counts.
 */
namespace SchoolBoardApp.Helpers
{
    public static class AppConstants
    {
        public const string Image_Folder = @"content\images";
        public const int Results_On_Admin_Page = 10;
        public const int Results_On_Front_Page = 5;
    }
}
