/*
 * Renders a bitmap as HTML text art: each sampled pixel becomes a 0 or 1 digit inside a pre block,
 * coloured by a font tag reopened only when the colour changes along a row, and the markup is
 * returned as one string.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Drawing;
using System.Text;

namespace DORRERIA.Web.Utils
{
    public class Image2Html
    {
        private Image2Html(){}

        public static string  ConvertImage(Bitmap img , int scale) 
        {
            Bitmap b = img;
            MemoryStream memStream=new MemoryStream();
            StreamWriter objStreamWriter=new StreamWriter(memStream);
    
            objStreamWriter.WriteLine("<style>pre.sgdsdg{letter-spacing:-4px;word-spacing:-4px;line-height:2px;margin-top:0px;margin-bottom:0px;}</style>");
            objStreamWriter.WriteLine("<pre class=\"sgdsdg\"><b><font size='1pt'>");

            string curColor="";
            string tmpColor;
            // scale must be at least 1, because with 0 neither loop index ever advances.
            for (int y = 0; y < b.Height; y+=scale ) 
            {
                // Resetting per row makes each row open a fresh colour tag, since the previous one
                // is closed at the row's end.
                curColor="";
                for (int x = 0; x < b.Width; x+=scale) 
                {
                    Color c;
                    c = b.GetPixel(x, y);
                    // The low three bytes of the ARGB value give RRGGBB as six hex digits, e.g.
                    // ff1a2b3c becomes 1a2b3c.
                    tmpColor=(c.ToArgb() & 0xFFFFFF).ToString("x6");

                    if (string.Compare(tmpColor,curColor)!=0)
                    {
                        if (curColor.Length > 0) 
                        {
                            objStreamWriter.Write("</font>");
                        }
                        objStreamWriter.Write("<font color='#" + tmpColor +"'>");
                        curColor=tmpColor;
                    }
                    // The low byte of the ARGB value is blue, so shifting right by 7 writes 1 when
                    // blue is 128 or more, else 0; blue 0x3c gives 0.
                    objStreamWriter.Write(((byte)c.ToArgb())>>7);
                 }
                objStreamWriter.Write("</font>");
                objStreamWriter.WriteLine();
            }
            objStreamWriter.Write("</font></b></pre>");
            // Closing flushes buffered text into the memory stream before ToArray reads it.
            objStreamWriter.Close();
            objStreamWriter=null;


            byte[] len=memStream.ToArray();
            string strResult=System.Text.Encoding.ASCII.GetString(len);

            return strResult;
        }
    }
}
