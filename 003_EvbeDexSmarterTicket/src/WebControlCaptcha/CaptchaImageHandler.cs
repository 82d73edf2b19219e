/*
 * Serves a captcha picture as JPEG: with no guid query value a new CaptchaImage is drawn,
 * otherwise the instance cached under that guid is taken out of the cache, so each cached image
 * can be fetched only once.
 */
using System;
using System.Web;
using HtmlCaptcha;
using System.Drawing.Imaging;


namespace WebControlCaptcha
{
    public class CaptchaImageHandler : IHttpHandler
    {

        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {

            HttpApplication oApp = context.ApplicationInstance;


            string sGUID = Convert.ToString(oApp.Request.QueryString["guid"]);

            CaptchaImage ci = null;

            if (string.IsNullOrEmpty(sGUID))
            {
                ci = new CaptchaImage();
            }
            else
            {
                ci = (CaptchaImage)oApp.Context.Cache[sGUID];
                // clear cache the cache to save on memory.
                oApp.Context.Cache.Remove(sGUID);
            }


            // A missing or already-served guid leaves ci null, and the response is then an empty
            // 200 with a JPEG content type.
            if (ci != null)
            {
                ci.Image.Save(oApp.Context.Response.OutputStream, ImageFormat.Jpeg);
            }
            oApp.Response.ContentType = "image/jpeg";
            oApp.Response.StatusCode = 200;

            oApp.Response.End();
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
