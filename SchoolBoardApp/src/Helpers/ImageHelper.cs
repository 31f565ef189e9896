using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using SkiaSharp;

namespace SchoolBoardApp.Helpers
{
    /// <summary>
    /// Checks an uploaded image's width and stores it under a new unique name in the image folder.
    /// </summary>
    public class ImageHelper
    {
        private const int Min_Width = 400;
        private readonly IWebHostEnvironment hostingEnvironment;

        public ImageHelper(IWebHostEnvironment hostingEnvironment)
        {
            this.hostingEnvironment = hostingEnvironment;
        }

        /// <summary>
        /// Returns "TooSmall" for an image under 400 px wide (or one that can't be read), else
        /// "SaveSuccess" with the stored file's name.
        /// </summary>
        public string CheckAndSave(IFormFile file, out string fileName)
        {
            fileName = null;
            using (var stream = file.OpenReadStream())
            using (var codec = SKCodec.Create(stream))
            {
                if (codec == null || codec.Info.Width < Min_Width)
                    return "TooSmall";
            }

            fileName = Guid.NewGuid() + Path.GetExtension(file.FileName);
            using (var target = File.Create(Path.Combine(hostingEnvironment.WebRootPath, AppConstants.Image_Folder, fileName)))
                file.CopyTo(target);
            return "SaveSuccess";
        }
    }
}
