/*
 * Shows a dialog for uploading one local file and posts it to a server. The constructor sorts the
 * file into an image, audio or other category by its extension, then LoadFileInfo fills the title,
 * description and category label, and shows a preview for images. For audio, ReadAudioTags reads
 * title, artist, album and comment from ID3v2 frames, or else from the 128-byte ID3v1 trailer;
 * DecodeTextFrame, DecodeCommentFrame and ReadId3v1Field turn the raw bytes into text. The
 * readonly path, category, subCategory and the two type flags are set once in the constructor, and
 * both LoadFileInfo and the upload click handler read them.
 */
using App.Strings;

namespace Dialogs
{
    public class UploadForm : App.Common.BaseForm
    {
        /// <summary>
        /// Full path given to the constructor; used for display, tag reading, the preview and the
        /// bytes that are uploaded.
        /// </summary>
        private readonly string filePath;
        /// <summary>
        /// Chosen in the constructor from the extension; LoadFileInfo maps it to a display text,
        /// and it is sent as a form field.
        /// </summary>
        private readonly string category;
        private readonly string subCategory;
        /// <summary>
        /// Set only when the extension is in audioExtensions and not in imageExtensions, because
        /// the image test wins.
        /// </summary>
        private readonly bool isAudio;
        private readonly bool isImage;
        private System.Windows.Forms.Label fileNameLabel;
        private System.Windows.Forms.Label categoryLabel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.TextBox titleTextBox;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TextBox descriptionTextBox;
        /// <summary>
        /// Shown only for audio files; its checked state picks one of two string values sent with
        /// the upload.
        /// </summary>
        private System.Windows.Forms.CheckBox optionCheckBox;

        /// <summary>
        /// Colours the controls built by InitializeComponent, so it must run after that call; every
        /// control gets a null check, so a missing control is skipped rather than throwing.
        /// </summary>
        private void ApplyTheme()
        {
            BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            System.Drawing.Color color = System.Drawing.Color.FromArgb(220, 220, 220);
            foreach (System.Windows.Forms.Label label in new System.Windows.Forms.Label[] { fileNameLabel, categoryLabel, titleLabel, descriptionLabel })
            {
                if (label != null)
                {
                    label.ForeColor = color;
                    label.BackColor = System.Drawing.Color.Transparent;
                }
            }
            if (optionCheckBox != null)
            {
                optionCheckBox.ForeColor = color;
                optionCheckBox.BackColor = System.Drawing.Color.Transparent;
            }
            foreach (System.Windows.Forms.TextBox textBox in new System.Windows.Forms.TextBox[] { titleTextBox, descriptionTextBox })
            {
                if (textBox != null)
                {
                    textBox.BackColor = System.Drawing.Color.FromArgb(50, 50, 50);
                    textBox.ForeColor = System.Drawing.Color.FromArgb(235, 235, 235);
                    textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                }
            }
            if (previewPictureBox != null)
            {
                previewPictureBox.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            }
            // The upload button gets the accent colour and the cancel button a neutral grey, each
            // with a lighter hover shade.
            StyleButton(uploadButton, System.Drawing.Color.FromArgb(33, 150, 243), System.Drawing.Color.FromArgb(100, 181, 246));
            StyleButton(cancelButton, System.Drawing.Color.FromArgb(60, 60, 60), System.Drawing.Color.FromArgb(80, 80, 80));
        }

        /// <summary>
        /// A null button is ignored. UseVisualStyleBackColor has to be false, or the system style
        /// draws over BackColor; MouseOverBackColor takes effect only with the Flat style set just
        /// before.
        /// </summary>
        private static void StyleButton(System.Windows.Forms.Button button, System.Drawing.Color backColor, System.Drawing.Color hoverColor)
        {
            if (button == null)
            {
                return;
            }
            button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button.UseVisualStyleBackColor = false;
            button.BackColor = backColor;
            button.ForeColor = System.Drawing.Color.White;
            button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(70, 70, 70);
            button.FlatAppearance.MouseOverBackColor = hoverColor;
        }

        /// <summary>
        /// Compared against Path.GetExtension output with OrdinalIgnoreCase, so a match does not
        /// depend on letter case.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> imageExtensions = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            StringTable.jwo(),
            StringTable.jwp(),
            StringTable.GetString247(),
            StringTable.jwq(),
            StringTable.jwr()
        };

        /// <summary>
        /// Only the GetString225 entry is parsed by ReadAudioTags; the other audio extensions still
        /// count as audio but get no tag data.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> audioExtensions = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            StringTable.GetString225(),
            StringTable.mrz(),
            StringTable.msa(),
            StringTable.msb(),
            StringTable.msc()
        };

        /// <summary>
        /// Order matters here: the controls must exist before theming, and category and subCategory
        /// are readonly, so they must be set here before LoadFileInfo reads them.
        /// </summary>
        public UploadForm(string path)
        {
            InitializeComponent();
            App.Common.WindowDarkMode.ApplyDarkMode(this);
            ApplyTheme();
            filePath = path;
            // A path with no extension gives an empty extension, which matches neither set, so the
            // file falls into the third category.
            string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            isImage = imageExtensions.Contains(extension);
            isAudio = audioExtensions.Contains(extension);
            // An extension present in both sets counts as an image, because this branch is tested
            // first.
            if (isImage)
            {
                category = StringTable.mqk();
                subCategory = StringTable.GetString31();
            }
            else if (isAudio)
            {
                category = StringTable.mql();
                subCategory = StringTable.mqm();
            }
            else
            {
                category = StringTable.mqn();
                subCategory = StringTable.mqo();
            }
            LoadFileInfo();
        }

        /// <summary>
        /// Fills the form from filePath and the type flags, then, for images, loads a preview and
        /// moves every control below it.
        /// </summary>
        private void LoadFileInfo()
        {
            string fileName = System.IO.Path.GetFileName(filePath);
            fileNameLabel.Text = fileName;
            if (isAudio)
            {
                (string title, string artist, string album, string comment) = ReadAudioTags(filePath);
                // With both title and artist present they are joined by the lve separator; with
                // only a title, just the title is used; otherwise the name without extension is
                // used.
                if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(artist))
                {
                    titleTextBox.Text = title + StringTable.lve() + artist;
                }
                else if (!string.IsNullOrEmpty(title))
                {
                    titleTextBox.Text = title;
                }
                else
                {
                    titleTextBox.Text = System.IO.Path.GetFileNameWithoutExtension(filePath);
                }
                // Each tag present adds one labelled line. The comment follows after a blank line
                // and without a label; an empty field adds nothing.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(title))
                {
                    sb.AppendLine($"{StringTable.mqp()}{title}");
                }
                if (!string.IsNullOrEmpty(artist))
                {
                    sb.AppendLine($"{StringTable.mqq()}{artist}");
                }
                if (!string.IsNullOrEmpty(album))
                {
                    sb.AppendLine($"{StringTable.mqr()}{album}");
                }
                if (!string.IsNullOrEmpty(comment))
                {
                    sb.AppendLine();
                    sb.Append(comment);
                }
                descriptionTextBox.Text = sb.ToString();
            }
            else
            {
                titleTextBox.Text = System.IO.Path.GetFileNameWithoutExtension(filePath);
            }
            string text;
            // The cases use when guards because the category strings are not constants; an unknown
            // category is shown as it is.
            switch (category)
            {
                case var value when value == StringTable.mqk():
                    text = StringTable.mqs();
                    break;
                case var value when value == StringTable.mql():
                    text = StringTable.mqt();
                    break;
                case var value when value == StringTable.mqn():
                    text = StringTable.mqu();
                    break;
                default:
                    text = category;
                    break;
            }
            string text2 = text;
            // The subCategory is wrapped between the mqv and GetString182 strings; when it is
            // empty, the GetString31 value is used instead.
            string text3 = (string.IsNullOrEmpty(subCategory) ? StringTable.GetString31() : $"{StringTable.mqv()}{subCategory}{StringTable.GetString182()}");
            categoryLabel.Text = $"{StringTable.mqw()}{text2}{text3}";
            optionCheckBox.Visible = isAudio;
            if (isImage)
            {
                try
                {
                    // The file is copied into a memory stream so the file handle is closed when
                    // this block ends. Image.FromStream needs its stream to stay readable for the
                    // life of the image, so the memory stream is left open.
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                        fileStream.CopyTo(memoryStream);
                        memoryStream.Position = 0L;
                        previewPictureBox.Image = System.Drawing.Image.FromStream(memoryStream);
                        previewPictureBox.Visible = true;
                        // The offsets repeat the designer layout, where the first label sits at
                        // y=12, shifted down to just below the preview. The preview spans 12 to
                        // 212, so num is 220, the buttons move to 413 and the client height
                        // becomes 455.
                        int num = previewPictureBox.Bottom + 8;
                        fileNameLabel.Top = num;
                        categoryLabel.Top = num + 23;
                        titleLabel.Top = num + 50;
                        titleTextBox.Top = num + 47;
                        descriptionLabel.Top = num + 80;
                        descriptionTextBox.Top = num + 77;
                        optionCheckBox.Top = num + 166;
                        uploadButton.Top = num + 193;
                        cancelButton.Top = num + 193;
                        ClientSize = new System.Drawing.Size(384, num + 235);
                    }
                }
                catch
                {
                    previewPictureBox.Visible = false;
                }
            }
            else
            {
                previewPictureBox.Visible = false;
            }
        }

        /// <summary>
        /// An async void event handler: every exception is caught here, because none could reach a
        /// caller. An empty title stops the upload before any request is sent.
        /// </summary>
        private async void UploadButton_Click(object sender, System.EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(titleTextBox.Text))
            {
                MessageDialog.ShowMessage(StringTable.oeh(), StringTable.jwj());
                return;
            }
            // Disabling the button blocks a second click while the request runs; the finally block
            // restores it on every path, including the early returns.
            uploadButton.Enabled = false;
            uploadButton.Text = StringTable.oei();
            try
            {
                // An empty result from RequestInputAsync cancels the upload with a message; its
                // value is otherwise sent as the first form field.
                string text = await Overlay.MessageHandlers.RequestInputAsync();
                if (string.IsNullOrEmpty(text))
                {
                    MessageDialog.ShowMessage(StringTable.oej(), StringTable.kft());
                    return;
                }
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    // When this timeout elapses, HttpClient throws TaskCanceledException, which
                    // the first catch below reports with its own message.
                    client.Timeout = System.TimeSpan.FromSeconds(60.0);
                    using (System.Net.Http.MultipartFormDataContent form = new System.Net.Http.MultipartFormDataContent())
                    {
                        form.Add(new System.Net.Http.StringContent(text), StringTable.oek());
                        form.Add(new System.Net.Http.StringContent(category), StringTable.oel());
                        form.Add(new System.Net.Http.StringContent(subCategory), StringTable.oem());
                        form.Add(new System.Net.Http.StringContent(titleTextBox.Text.Trim()), StringTable.oen());
                        form.Add(new System.Net.Http.StringContent(descriptionTextBox.Text.Trim()), StringTable.oeo());
                        form.Add(new System.Net.Http.StringContent(optionCheckBox.Checked ? StringTable.GetString159() : StringTable.GetString158()), StringTable.oep());
                        form.Add(new System.Net.Http.StringContent(System.IO.Path.GetFileName(filePath)), StringTable.oeq());
                        // The extension is sent without its leading dot, so a path ending in
                        // ".png" sends "png".
                        form.Add(new System.Net.Http.StringContent(System.IO.Path.GetExtension(filePath).TrimStart('.')), StringTable.oer());
                        byte[] content = await System.IO.File.ReadAllBytesAsync(filePath);
                        System.Net.Http.ByteArrayContent byteArrayContent = new System.Net.Http.ByteArrayContent(content);
                        byteArrayContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(StringTable.oes());
                        // The whole file is read into memory and attached as the file part; its
                        // content type and file name come from the string table, not from the
                        // local file.
                        form.Add(byteArrayContent, StringTable.oet(), StringTable.oeu());
                        string text2 = Overlay.AppPaths.GetUploadUrl();
                        System.Net.Http.HttpResponseMessage response = await client.PostAsync(text2, form);
                        string text3 = (await response.Content.ReadAsStringAsync()).Trim();
                        // A reply that is empty or does not start with '{' is not parsed as JSON.
                        // Up to 300 characters of it are shown, so a 1000-character reply is cut
                        // to its first 300.
                        if (string.IsNullOrEmpty(text3) || text3[0] != '{')
                        {
                            string text4 = ((text3.Length <= 300) ? text3 : text3.Substring(0, 300));
                            MessageDialog.ShowMessage(StringTable.oew() + text4, StringTable.kft());
                            return;
                        }
                        System.Text.Json.JsonElement jsonElement = System.Text.Json.JsonDocument.Parse(text3).RootElement;
                        // A missing status property makes GetProperty throw, and the general catch
                        // reports that. A null value is replaced by GetString31. Only a match with
                        // ksb counts as success, sets DialogResult.OK and closes the dialog.
                        if ((jsonElement.GetProperty(StringTable.mac()).GetString() ?? StringTable.GetString31()) == StringTable.ksb())
                        {
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            Close();
                        }
                        else
                        {
                            // On failure the server's message property is shown if present and not
                            // null; otherwise the oey default is shown.
                            string text5 = (jsonElement.TryGetProperty(StringTable.oex(), out var value) ? (value.GetString() ?? StringTable.oey()) : StringTable.oey());
                            MessageDialog.ShowMessage(StringTable.oez() + text5, StringTable.kft());
                        }
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                MessageDialog.ShowMessage(StringTable.ofa(), StringTable.kft());
            }
            catch (System.Exception ex)
            {
                MessageDialog.ShowMessage(StringTable.ofb() + ex.Message, StringTable.kft());
            }
            finally
            {
                uploadButton.Enabled = true;
                uploadButton.Text = StringTable.mrv();
            }
        }

        /// <summary>
        /// Reports Cancel to whoever opened the dialog, then closes it.
        /// </summary>
        private void CancelButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Parses only files with the GetString225 extension; every other path, a read failure or a
        /// file without usable tags gives GetString31 in all four fields. ID3v2 frames come first,
        /// and the ID3v1 trailer is used when they give neither a title nor an artist.
        /// </summary>
        private static (string Title, string Artist, string Album, string Comment) ReadAudioTags(string path)
        {
            if (!System.IO.Path.GetExtension(path).Equals(StringTable.GetString225(), System.StringComparison.OrdinalIgnoreCase))
            {
                return (StringTable.GetString31(), StringTable.GetString31(), StringTable.GetString31(), StringTable.GetString31());
            }
            try
            {
                using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    byte[] array = new byte[10];
                    // The 10-byte ID3v2 header has a signature in bytes 0 to 2, the major version
                    // in byte 3 and the tag size in bytes 6 to 9.
                    if (fileStream.Read(array, 0, 10) == 10 && array[0] == 73 && array[1] == 68 && array[2] == 51)
                    {
                        int num = array[3];
                        // The tag size uses 7 bits per byte (synchsafe): bytes 00 00 02 01 give
                        // (2<<7)|1 = 257.
                        int num2 = (array[6] << 21) | (array[7] << 14) | (array[8] << 7) | array[9];
                        string text = StringTable.GetString31();
                        string text2 = StringTable.GetString31();
                        string text3 = StringTable.GetString31();
                        string text4 = StringTable.GetString31();
                        int num3 = 10;
                        // Frames are scanned from just after the header up to the tag end, capped
                        // at the file length, so a size larger than the file cannot send reads
                        // past it.
                        int num4 = System.Math.Min(num2 + 10, (int)fileStream.Length);
                        // The loop stops when fewer than 10 bytes remain. A short read, a zero
                        // byte where a frame ID should be (padding), or a size that is zero or
                        // runs past the tag end also stops it.
                        while (num3 < num4 - 10)
                        {
                            fileStream.Seek(num3, System.IO.SeekOrigin.Begin);
                            // Version 3 and later use 10-byte frame headers with 4-character IDs;
                            // earlier versions use 6-byte headers with 3-character IDs.
                            if (num >= 3)
                            {
                                byte[] array2 = new byte[10];
                                if (fileStream.Read(array2, 0, 10) != 10)
                                {
                                    break;
                                }
                                string @string = System.Text.Encoding.ASCII.GetString(array2, 0, 4);
                                if (@string[0] == 0)
                                {
                                    break;
                                }
                                // Version 4 stores frame sizes synchsafe and version 3 as plain
                                // big-endian: bytes 00 00 02 01 give 257 in the first case and 513
                                // in the second.
                                int num5 = ((num == 4) ? ((array2[4] << 21) | (array2[5] << 14) | (array2[6] << 7) | array2[7]) : ((array2[4] << 24) | (array2[5] << 16) | (array2[6] << 8) | array2[7]));
                                if (num5 <= 0 || num5 > num4 - num3)
                                {
                                    break;
                                }
                                // Only the three text frames and the comment frame are read; any
                                // other frame is skipped by advancing past its header and size.
                                if (@string == StringTable.mqx() || @string == StringTable.mqy() || @string == StringTable.mqz())
                                {
                                    byte[] array3 = new byte[num5];
                                    fileStream.Read(array3, 0, num5);
                                    string text5 = DecodeTextFrame(array3);
                                    if (@string == StringTable.mqx())
                                    {
                                        text = text5;
                                    }
                                    else if (@string == StringTable.mqy())
                                    {
                                        text2 = text5;
                                    }
                                    else if (@string == StringTable.mqz())
                                    {
                                        text3 = text5;
                                    }
                                }
                                else if (@string == StringTable.mra())
                                {
                                    byte[] array4 = new byte[num5];
                                    fileStream.Read(array4, 0, num5);
                                    text4 = DecodeCommentFrame(array4);
                                }
                                // Moving by header plus size positions the next Seek at the
                                // following frame, whether or not this frame's body was read.
                                num3 += 10 + num5;
                            }
                            else
                            {
                                byte[] array5 = new byte[6];
                                if (fileStream.Read(array5, 0, 6) != 6)
                                {
                                    break;
                                }
                                string string2 = System.Text.Encoding.ASCII.GetString(array5, 0, 3);
                                if (string2[0] == 0)
                                {
                                    break;
                                }
                                // Version 2 frame sizes are 24-bit big-endian, so bytes 00 02 01
                                // give 513.
                                int num6 = (array5[3] << 16) | (array5[4] << 8) | array5[5];
                                if (num6 <= 0 || num6 > num4 - num3)
                                {
                                    break;
                                }
                                if (string2 == StringTable.mrb() || string2 == StringTable.mrc() || string2 == StringTable.mrd())
                                {
                                    byte[] array6 = new byte[num6];
                                    fileStream.Read(array6, 0, num6);
                                    string text6 = DecodeTextFrame(array6);
                                    if (string2 == StringTable.mrb())
                                    {
                                        text = text6;
                                    }
                                    else if (string2 == StringTable.mrc())
                                    {
                                        text2 = text6;
                                    }
                                    else if (string2 == StringTable.mrd())
                                    {
                                        text3 = text6;
                                    }
                                }
                                else if (string2 == StringTable.mre())
                                {
                                    byte[] array7 = new byte[num6];
                                    fileStream.Read(array7, 0, num6);
                                    text4 = DecodeCommentFrame(array7);
                                }
                                num3 += 6 + num6;
                            }
                        }
                        // ID3v2 results are used only if a title or an artist was found; otherwise
                        // the ID3v1 trailer is tried even when a tag header was present.
                        if (!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(text2))
                        {
                            return (text, text2, text3, text4);
                        }
                    }
                    if (fileStream.Length >= 128)
                    {
                        // An ID3v1 tag is the last 128 bytes of the file, so files shorter than
                        // that are not checked.
                        fileStream.Seek(-128L, System.IO.SeekOrigin.End);
                        byte[] array8 = new byte[128];
                        fileStream.Read(array8, 0, 128);
                        if (array8[0] == 84 && array8[1] == 65 && array8[2] == 71)
                        {
                            // ID3v1 fields are fixed 30-byte slots at offsets 3, 33 and 63 for
                            // title, artist and album; this layout has no comment field, so
                            // GetString31 is returned for it.
                            string title = ReadId3v1Field(array8, 3, 30);
                            string artist = ReadId3v1Field(array8, 33, 30);
                            string album = ReadId3v1Field(array8, 63, 30);
                            return (title, artist, album, StringTable.GetString31());
                        }
                    }
                }
            }
            catch
            {
            }
            return (StringTable.GetString31(), StringTable.GetString31(), StringTable.GetString31(), StringTable.GetString31());
        }

        /// <summary>
        /// A comment frame holds an encoding byte, a 3-byte language code, a terminated description
        /// and then the text; only the text is returned. Fewer than 5 bytes, or no bytes after the
        /// description, gives GetString31.
        /// </summary>
        private static string DecodeCommentFrame(byte[] data)
        {
            if (data.Length < 5)
            {
                return StringTable.GetString31();
            }
            byte b = data[0];
            // Starts at 4 to skip the encoding byte and the language code.
            int index = 4;
            System.Text.Encoding encoding;
            switch (b)
            {
                // Encoding 0 and any unknown value are read as Latin1.
                default:
                    encoding = System.Text.Encoding.Latin1;
                    break;
                case 1:
                    // The byte order mark at the start of the description picks the byte order.
                    encoding = data.Length > 5 && data[4] == 0xFE && data[5] == 0xFF ? System.Text.Encoding.BigEndianUnicode : System.Text.Encoding.Unicode;
                    break;
                case 2:
                    encoding = System.Text.Encoding.BigEndianUnicode;
                    break;
                case 3:
                    encoding = System.Text.Encoding.UTF8;
                    break;
            }
            System.Text.Encoding encoding2 = encoding;
            // UTF-16 descriptions end with a two-byte zero pair checked on 2-byte steps, so a zero
            // high or low byte inside a character is not taken for the end; other encodings end at
            // a single zero byte.
            if (b == 1 || b == 2)
            {
                while (index + 1 < data.Length)
                {
                    if (data[index] == 0 && data[index + 1] == 0)
                    {
                        index += 2;
                        break;
                    }
                    index += 2;
                }
            }
            else
            {
                for (; index < data.Length; index++)
                {
                    if (data[index] == 0)
                    {
                        index++;
                        break;
                    }
                }
            }
            if (index >= data.Length)
            {
                return StringTable.GetString31();
            }
            // Two sequences are first folded into the GetString72 value, and that is then replaced
            // with Environment.NewLine, so each kind of line break ends up as the platform
            // newline.
            return CleanText(encoding2.GetString(data, index, data.Length - index)).Replace(StringTable.mrf(), StringTable.GetString72()).Replace(StringTable.mrg(), StringTable.GetString72())
                .Replace(StringTable.GetString72(), System.Environment.NewLine);
        }

        /// <summary>
        /// The first byte selects the encoding and the rest is decoded as text; data shorter than 2
        /// bytes gives GetString31.
        /// </summary>
        private static string DecodeTextFrame(byte[] data)
        {
            if (data.Length < 2)
            {
                return StringTable.GetString31();
            }
            byte b = data[0];
            int index = 1;
            string text;
            switch (b)
            {
                // Encoding 0 and any unknown value are read as Latin1.
                default:
                    text = System.Text.Encoding.Latin1.GetString(data, index, data.Length - index);
                    break;
                case 1:
                    // The byte order mark picks the byte order: FE FF is big-endian, FF FE little-endian.
                    text = (data.Length > 2 && data[1] == 0xFE && data[2] == 0xFF ? System.Text.Encoding.BigEndianUnicode : System.Text.Encoding.Unicode).GetString(data, index, data.Length - index);
                    break;
                case 2:
                    text = System.Text.Encoding.BigEndianUnicode.GetString(data, index, data.Length - index);
                    break;
                case 3:
                    text = System.Text.Encoding.UTF8.GetString(data, index, data.Length - index);
                    break;
            }
            return CleanText(text);
        }

        /// <summary>
        /// Removes every match of the mrh pattern, then trims whitespace from both ends.
        /// </summary>
        private static string CleanText(string value)
        {
            return System.Text.RegularExpressions.Regex.Replace(value, StringTable.mrh(), StringTable.GetString31()).Trim();
        }

        /// <summary>
        /// Decodes one fixed-width ID3v1 slot and trims trailing zero padding and surrounding
        /// whitespace.
        /// </summary>
        private static string ReadId3v1Field(byte[] data, int offset, int length)
        {
            string text = System.Text.Encoding.UTF8.GetString(data, offset, length).TrimEnd('\0').Trim();
            // A replacement character means the bytes were not valid UTF-8, so the slot is decoded
            // again with code page 949; TrimEnd(new char[1]) trims the same zero character as the
            // first attempt.
            if (text.Contains('\ufffd'))
            {
                text = System.Text.Encoding.GetEncoding(949).GetString(data, offset, length).TrimEnd(new char[1]).Trim();
            }
            return text;
        }

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox previewPictureBox;
        private System.Windows.Forms.Button uploadButton;
        private System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// Builds the designer layout that LoadFileInfo later shifts for images; the preview starts
        /// hidden, and the option box starts hidden until LoadFileInfo shows it for audio.
        /// </summary>
        private void InitializeComponent()
        {
            previewPictureBox = new System.Windows.Forms.PictureBox();
            fileNameLabel = new System.Windows.Forms.Label();
            categoryLabel = new System.Windows.Forms.Label();
            titleLabel = new System.Windows.Forms.Label();
            titleTextBox = new System.Windows.Forms.TextBox();
            descriptionLabel = new System.Windows.Forms.Label();
            descriptionTextBox = new System.Windows.Forms.TextBox();
            optionCheckBox = new System.Windows.Forms.CheckBox();
            uploadButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)previewPictureBox).BeginInit();
            SuspendLayout();
            previewPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            previewPictureBox.Location = new System.Drawing.Point(12, 12);
            previewPictureBox.Name = StringTable.mri();
            previewPictureBox.Size = new System.Drawing.Size(360, 200);
            previewPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            previewPictureBox.TabIndex = 0;
            previewPictureBox.TabStop = false;
            previewPictureBox.Visible = false;
            fileNameLabel.AutoSize = true;
            fileNameLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9.75f, System.Drawing.FontStyle.Bold);
            fileNameLabel.Location = new System.Drawing.Point(12, 12);
            fileNameLabel.Name = StringTable.mrj();
            fileNameLabel.Size = new System.Drawing.Size(44, 17);
            fileNameLabel.TabIndex = 1;
            fileNameLabel.Text = StringTable.mrk();
            categoryLabel.AutoSize = true;
            categoryLabel.Location = new System.Drawing.Point(12, 35);
            categoryLabel.Name = StringTable.mrl();
            categoryLabel.Size = new System.Drawing.Size(44, 15);
            categoryLabel.TabIndex = 2;
            categoryLabel.Text = StringTable.mrm();
            titleLabel.AutoSize = true;
            titleLabel.Location = new System.Drawing.Point(12, 62);
            titleLabel.Name = StringTable.mrn();
            titleLabel.Size = new System.Drawing.Size(31, 15);
            titleLabel.TabIndex = 3;
            titleLabel.Text = StringTable.mro();
            titleTextBox.Location = new System.Drawing.Point(52, 59);
            titleTextBox.Name = StringTable.mrp();
            titleTextBox.Size = new System.Drawing.Size(320, 23);
            titleTextBox.TabIndex = 4;
            descriptionLabel.AutoSize = true;
            descriptionLabel.Location = new System.Drawing.Point(12, 92);
            descriptionLabel.Name = StringTable.mrq();
            descriptionLabel.Size = new System.Drawing.Size(31, 15);
            descriptionLabel.TabIndex = 5;
            descriptionLabel.Text = StringTable.mkx();
            descriptionTextBox.Location = new System.Drawing.Point(52, 89);
            descriptionTextBox.Multiline = true;
            descriptionTextBox.Name = StringTable.mrr();
            descriptionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            descriptionTextBox.Size = new System.Drawing.Size(320, 80);
            descriptionTextBox.TabIndex = 6;
            optionCheckBox.AutoSize = true;
            optionCheckBox.Location = new System.Drawing.Point(12, 178);
            optionCheckBox.Name = StringTable.mrs();
            optionCheckBox.Size = new System.Drawing.Size(152, 19);
            optionCheckBox.TabIndex = 7;
            optionCheckBox.Text = StringTable.mrt();
            optionCheckBox.Visible = false;
            uploadButton.Location = new System.Drawing.Point(196, 205);
            uploadButton.Name = StringTable.mru();
            uploadButton.Size = new System.Drawing.Size(85, 30);
            uploadButton.TabIndex = 8;
            uploadButton.Text = StringTable.mrv();
            uploadButton.UseVisualStyleBackColor = true;
            uploadButton.Click += new System.EventHandler(UploadButton_Click);
            cancelButton.Location = new System.Drawing.Point(287, 205);
            cancelButton.Name = StringTable.mrw();
            cancelButton.Size = new System.Drawing.Size(85, 30);
            cancelButton.TabIndex = 9;
            cancelButton.Text = StringTable.mol();
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new System.EventHandler(CancelButton_Click);
            AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(384, 247);
            Controls.Add(previewPictureBox);
            Controls.Add(fileNameLabel);
            Controls.Add(categoryLabel);
            Controls.Add(titleLabel);
            Controls.Add(titleTextBox);
            Controls.Add(descriptionLabel);
            Controls.Add(descriptionTextBox);
            Controls.Add(optionCheckBox);
            Controls.Add(uploadButton);
            Controls.Add(cancelButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.mrx();
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = StringTable.mry();
            ((System.ComponentModel.ISupportInitialize)previewPictureBox).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
