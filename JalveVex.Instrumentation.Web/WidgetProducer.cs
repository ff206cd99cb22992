/*
 * A web control that draws an Instrument model as a picture and can also serve it as a whole
 * response. At render time the instrument is embedded in an img tag as a base64 JPEG data URI.
 * Outside design mode, OnInit hooks the page's Init event. That handler reads the query string,
 * sets element properties and output options, and replaces the page's response with the instrument
 * as XML, SVG, Flash or a raster image. The license is read in the constructor; a trial license
 * stamps a watermark on raster output, and StringRegKey applies decoded keys only in design mode.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.Reflection;

using JalveVex.Instrumentation.Model;
using JalveVex.Framework.Serialization;
using JalveVex.Framework.Licensing;
using JalveVex.Framework.Utilities;

using System.Text;

namespace JalveVex.Instrumentation.Web
{
    [ToolboxData("<{0}:WidgetProducer runat=server></{0}:WidgetProducer>")]
    [Designer(typeof(JalveVex.Instrumentation.Web.Design.WidgetProducerDesigner))]
    [LicenseProvider(typeof(JalveVexLicenseProvider))]
    public class WidgetProducer : WebControl
    {
        /// <summary>
        /// Stays null when validation in the constructor throws, because the exception is caught
        /// here and only reported.
        /// </summary>
        public JalveVexLicense license;
        public WidgetProducer()
        {
            try
            {
                // LicenseManager.Validate throws LicenseException when the provider grants no
                // license, so the cast only runs on success.
                license = (JalveVexLicense)LicenseManager.Validate(typeof(WidgetProducer), this);
            }
            catch (LicenseException)
            {
                MessageBox.Show("LicenseException");
            }
        }

        #region Instrument

        /// <summary>
        /// Created on first read of Instrument, so callers reading the property always get an
        /// object.
        /// </summary>
        private Instrument instrument = null;

        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Instrument Instrument
        {
            get
            {
                if (instrument == null)
                {
                    instrument = new Instrument();
                }
                return instrument;
            }
            set
            {
                // Assigning null leaves the field empty, and the next read of Instrument builds a
                // fresh default instrument.
                if (instrument != value)
                {
                    instrument = value;
                }
            }
        }

        /// <summary>
        /// This string is what the designer persists; the Instrument object itself is hidden from
        /// serialization and restored from this text.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue("")]
        public string InstrumentData
        {
            get
            {
                if (Instrument != null)
                {
                    StringWriter sw = new StringWriter();
                    XSerializationManager.Write(Instrument, sw);
                    return sw.GetStringBuilder().ToString();
                }
                return string.Empty;
            }
            set
            {
                // An empty or null string drops the current instrument rather than trying to
                // deserialize nothing.
                if ((value == null) || (value == String.Empty))
                {
                    instrument = null;
                }
                else
                {
                    instrument = (Instrument)XSerializationManager.Read(new StringReader(value));
                }
            }
        }

        #endregion Instrument

        private void SaveInstrumentImage(Stream stream, string format, byte quality)
        {
            // A trial license adds a centered, half-transparent magenta "Trial" label (alpha 128
            // of 255) before encoding.
            System.Drawing.Image image = Instrument.CreateImage(96);
            if (license.IsTrial)
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    StringFormat fmt = new StringFormat();
                    fmt.Alignment = StringAlignment.Center;
                    fmt.LineAlignment = StringAlignment.Center;
                    SolidBrush sb = new SolidBrush(Color.FromArgb(128, Color.Magenta));
                    g.DrawString("Trial", new Font("Arial", 25), sb, image.Width / 2, image.Height / 2, fmt);
                }
            }

            // Format names must already be lower case. An unmatched name such as "tiff" writes
            // nothing to the stream, but the image is still disposed below.
            switch (format)
            {
                case "bmp":
                    image.Save(stream, ImageFormat.Bmp);
                    break;
                case "gif":
                    image.Save(stream, ImageFormat.Gif);
                    break;
                case "jpeg":
                    ImageCodecInfo codec = GetEncoderInfo("image/jpeg");

                    EncoderParameters encoderParameters = new EncoderParameters(1);
                    // The JPEG quality byte (0 to 255 as passed) is widened to long, as the
                    // Quality encoder parameter takes a long value.
                    encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);

                    image.Save(stream, codec, encoderParameters);
                    break;
                case "png":
                    image.Save(stream, ImageFormat.Png);
                    break;
                default:
                    break;

            }
            image.Dispose();
        }

        /// <summary>
        /// Returns the image codec with the given mime type
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Get image codecs for all image formats
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            // Find the correct image codec
            for (int i = 0; i < codecs.Length; i++)
                if (codecs[i].MimeType == mimeType)
                    return codecs[i];
            // Returns null when no installed encoder reports the requested MIME type.
            return null;
        }

        private bool InDesignMode
        {
            // Returns false when the control is not sited, as at normal page runtime.
            get { return (Site != null && Site.DesignMode); }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // The image goes inside the page itself, so the browser needs no file of the server.
            using (MemoryStream image = new MemoryStream())
            {
                // Uses fixed JPEG settings at quality 75; query-string options only affect the
                // Page_Init output path.
                SaveInstrumentImage(image, "jpeg", 75);
                writer.AddAttribute(HtmlTextWriterAttribute.Src, "data:image/jpeg;base64," + Convert.ToBase64String(image.ToArray()));
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!InDesignMode)
            {
                // Subscribing during the control's own init lets the handler run when the page
                // raises Init, before normal page rendering.
                this.Page.Init += new EventHandler(Page_Init);
            }
        }

        private void Page_Init(object sender, EventArgs e)
        {

            string format = "jpeg";
            byte quality = 75;
            foreach (string parameterName in this.Page.Request.QueryString.AllKeys)
            {
                // A key such as "Needle.Value=42" splits into two parts and sets property Value on
                // the element named Needle. Any other shape is read as an option by its first
                // part.
                string[] path = parameterName.Split('.');
                string parameterValue = this.Page.Request.QueryString[parameterName];
                if (path.Length == 2)
                {
                    Element element = Instrument.GetByName(path[0]);
                    if (element != null)
                    {
                        PropertyInfo pi = element.GetType().GetProperty(path[1]);
                        if (pi != null)
                        {
                            // TypeUtilities.CastType converts the text to the property's type. A
                            // null result skips the assignment, leaving the element unchanged.
                            object castResult = TypeUtilities.CastType(parameterValue, pi.PropertyType);
                            if (castResult != null)
                            {
                                pi.SetValue(element, castResult, new object[] { });
                            }
                        }
                    }
                }
                else
                {
                    switch (path[0].ToLower())
                    {
                        case "format":
                            // Lowercased so that "PNG" matches the "png" case in
                            // SaveInstrumentImage.
                            format = parameterValue.ToLower();
                            break;
                        case "quality":
                            byte parsed;
                            // Values outside 0 to 255 or non-numeric text fail TryParse, so
                            // quality keeps its default of 75.
                            if (Byte.TryParse(parameterValue, out parsed))
                                quality = parsed;
                            break;
                    }
                }
            }

            // Buffering and clearing content and headers ensure only the instrument bytes below
            // reach the client.
            this.Page.Response.Buffer = true;
            this.Page.Response.ClearContent();
            this.Page.Response.ClearHeaders();
            using (MemoryStream target = new MemoryStream())
            {
                if (format == "xml")
                {
                    // Disposing the writer flushes its UTF-16 text into target before ToArray
                    // runs. MemoryStream.ToArray still works after the stream is closed.
                    using (StreamWriter sw = new StreamWriter(target, Encoding.Unicode))
                    {
                        sw.Write(InstrumentData);
                    }

                    this.Page.Response.ContentType = "application/xml";
                }
                else if (format == "svg")
                {
                    Instrument.SaveAsImage(target, PictureFormat.Svg);

                    this.Page.Response.ContentType = "image/svg+xml";
                }
                else if (format == "flash")
                {
                    Instrument.SaveAsImage(target, PictureFormat.Swf);

                    this.Page.Response.ContentType = "application/x-shockwave-flash";
                }
                else
                {
                    SaveInstrumentImage(target, format, quality);

                    // Content type is derived from the format text, e.g. "gif" gives "image/gif".
                    this.Page.Response.ContentType = "image/" + format;
                }
                this.Page.Response.BinaryWrite(target.ToArray());
                // Response.End stops further page processing, so the page's own markup is never
                // rendered for these requests.
                this.Page.Response.End();
            }
        }

        [System.ComponentModel.DefaultValue("")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string StringRegKey
        {
            get
            {
                // No license or a trial license yields an empty string, so only a full
                // registration key is persisted.
                if (license == null)
                    return String.Empty;

                if (license.IsTrial)
                    return String.Empty;

                return license.RegKey;
            }
            set
            {
                string displayRegKey = String.Empty;
                if ((value != null) && (value.Length > 0))
                {
                    // A non-empty value is decoded before checking; an empty value passes an empty
                    // key on to SetRegKey.
                    displayRegKey = LicensingUtilities.DecodeLicenseKey(value);
                }
                SetRegKey(displayRegKey);
            }
        }

        private void SetRegKey(string newRegKey)
        {
            // Reads Site directly, so this requires the control to be sited. Keys are only checked
            // and applied while in design mode.
            if (Site.DesignMode)
            {
                license = LicensingUtilities.CheckRegKey(license, newRegKey);
            }
        }


    }



}
