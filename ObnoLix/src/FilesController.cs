/*
 * Serves files from the site's ~/images/ folder, builds the help-page link, and takes floor-map
 * uploads. The constructor maps the images folder to a physical path once per controller instance.
 * GetFiles lists that folder, and Get returns one file with a MIME type taken from its extension.
 * If the plain name is absent, Get tries a brand-suffixed name, and IsInImagesRoot rejects any
 * candidate whose full path lies outside the folder. getHelpFileURL picks the brand's help page
 * for a language, falling back to English and then a fixed page. UploadFloorMap decodes the first
 * uploaded part to learn its size and hands the bytes to LocationManager.
 */
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Drawing;
using System.IO;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Hosting;

namespace ObnoLix.Controllers
{
    /// <summary>
    /// Response item for GetFiles holding only a file name with extension and no folder.
    /// </summary>
    public class FilesInfo
    {
        public string FileName { get; set; }
    }

    public class FilesController : ApiController
    {
        /// <summary>
        /// Physical path of ~/images/, used as the base and the containment root for every lookup
        /// in this controller.
        /// </summary>
        private string _imagesRootPath;

        public FilesController()
        {
            _imagesRootPath = HostingEnvironment.MapPath("~/images/");
        }


        [HttpGet]
        [Route("files/help/{lang}")]
        [IsAuthenticated]
        public String getHelpFileURL(string lang)
        {
            // The brand path is relative to the site root, as the "~/" prefix shows. The fallback
            // chain is the requested language, then "en", then "/Help/index.html", which is used
            // without an existence check.
            string helpPath = CommonServersLib.Brands.BrandConfManager.Instance.GetHelpFilePath(lang);
            //if not exist, take default from english
            if(!File.Exists(HostingEnvironment.MapPath("~/" + helpPath)))
            {
                helpPath = CommonServersLib.Brands.BrandConfManager.Instance.GetHelpFilePath("en");
                if (!File.Exists(HostingEnvironment.MapPath("~/" + helpPath)))
                {
                    //if not exist, take the default help page
                    helpPath = "/Help/index.html";
                }
            }
            // Swaps the /Files/help/{lang} segment of the request path for helpPath (from the site
            // root, as the brand's path has no leading slash), so the link keeps the request's
            // scheme, host and application root. GetLeftPart drops the query string.
            return Request.RequestUri.GetLeftPart(System.UriPartial.Path).Replace("/Files/help/"+ lang, "/" + helpPath.TrimStart('/'));
        }

        [HttpGet]
        [IsAuthenticated]
        public List<FilesInfo> GetFiles()
        {
            List<FilesInfo> result = new List<FilesInfo>();
            // Directory.GetFiles lists only the top level of the folder, so subfolders are
            // ignored. An empty folder gives an empty list, and a missing one throws out of this
            // action uncaught.
            foreach (var filePath in Directory.GetFiles(_imagesRootPath))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                result.Add(new FilesInfo{FileName = fileInfo.Name});
            }
            return result;
        }


        [Route("files/{fileName}/{ext}")]
        [HttpGet]
        [RequireHttps]
        public HttpResponseMessage Get(string fileName, string ext)
        {
            
            // For fileName "logo" and ext "png", this looks for images/logo.png.
            var path = Path.Combine(_imagesRootPath, fileName + "." + ext);
            if (!IsInImagesRoot(path) || !File.Exists(path))
            {
                //try to get from brand specific
                string brandName = CommonServersLib.Brands.BrandConfManager.Instance.Read("BrandName");
                // With a brand name "X", the fallback is images/logox.png: the lowercased brand
                // name goes before the dot. Both candidates are checked against the images root
                // before File.Exists.
                path = Path.Combine(_imagesRootPath, fileName + brandName.ToLower() + "."+ ext);
                if(!IsInImagesRoot(path) || !File.Exists(path))
                    throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Create the response
            var result = new HttpResponseMessage(HttpStatusCode.OK);

            // Read the File into a Byte Array
            byte[] contents = File.ReadAllBytes(path);
            if (contents == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // The whole file is loaded into memory and sent as one byte array.
            result.Content = new ByteArrayContent(contents);

            // Set the Response Content Type from the file's extension
            result.Content.Headers.ContentType =
                new MediaTypeHeaderValue(MimeMapping.GetMimeMapping(path));

            return result;
        }

        private bool IsInImagesRoot(string path)
        {
            try
            {
                // GetFullPath resolves ".." segments, so "../web.config" is compared by its real
                // location. The trailing separator stops a sibling such as "images2" from passing
                // a plain prefix test on "images". The comparison ignores case.
                string root = Path.GetFullPath(_imagesRootPath);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Invalid path characters make GetFullPath throw; the path then counts as outside
                // the root, which Get turns into a 404.
                return false;
            }
        }

        [HttpPost]
        [Route("files/floorMap")]
        [RequireHttps]
        [IsAuthenticated]
        [ResponseType(typeof(Picture))]
        public async Task<IHttpActionResult> UploadFloorMap(string fileName, string description)
        {
            // The whole multipart body is buffered, but only the first part is used; fileName and
            // description bind from the query string.
            var content = await Request.Content.ReadAsMultipartAsync();

            Stream stream = await content.Contents[0].ReadAsStreamAsync();
            if (stream == null)
                return null;
            try
            {
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                // Rewinding is needed because the read above left the position at the end, and
                // Image.FromStream must decode from the start.
                stream.Position = 0;
                Image newImage = Image.FromStream(stream);
                int width = newImage.Width;
                int height = newImage.Height;

                // The image is decoded only to measure width and height; the raw bytes are what
                // get stored. Data that is not an image makes FromStream throw, and the catches
                // below return null instead of a result.
                return Ok(LocationManager.Instance.AddPicture(fileName, description, data, width, height));
            }
            catch (HttpException) {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            
        }
    }

}
