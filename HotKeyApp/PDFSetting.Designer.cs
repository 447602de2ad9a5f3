namespace HotKeyApp
{
    partial class PDFSetting
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDFSetting));
            this.groupBox_Property = new System.Windows.Forms.GroupBox();
            this.label_Resolution = new System.Windows.Forms.Label();
            this.comboBox_scanResolution = new System.Windows.Forms.ComboBox();
            this.comboBox_scanSize = new System.Windows.Forms.ComboBox();
            this.comboBox_scanMode = new System.Windows.Forms.ComboBox();
            this.comboBox_scanSource = new System.Windows.Forms.ComboBox();
            this.label_ScanSize = new System.Windows.Forms.Label();
            this.label_ScanMode = new System.Windows.Forms.Label();
            this.label_ScanSource = new System.Windows.Forms.Label();
            this.Btn_PDFSettingCancel = new System.Windows.Forms.Button();
            this.Btn_PDFSettingOK = new System.Windows.Forms.Button();
            this.Btn_PDFSettingDefault = new System.Windows.Forms.Button();
            this.groupBox_SaveAs = new System.Windows.Forms.GroupBox();
            this.checkBox_ocrPDF = new System.Windows.Forms.CheckBox();
            this.Btn_PDFSettingBrowser = new System.Windows.Forms.Button();
            this.textFilePath = new System.Windows.Forms.TextBox();
            this.label_SavePath = new System.Windows.Forms.Label();
            this.comboBox_Lang = new System.Windows.Forms.ComboBox();
            this.label_OCRLang = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.groupBox_Detection = new System.Windows.Forms.GroupBox();
            this.checkBox_Deskew = new System.Windows.Forms.CheckBox();
            this.checkBox_BlankRemoval = new System.Windows.Forms.CheckBox();
            this.checkBox_MultiFeed = new System.Windows.Forms.CheckBox();
            this.checkBox_TextEnhance = new System.Windows.Forms.CheckBox();
            this.groupBox_Property.SuspendLayout();
            this.groupBox_SaveAs.SuspendLayout();
            this.groupBox_Detection.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Property
            // 
            this.groupBox_Property.Controls.Add(this.label_Resolution);
            this.groupBox_Property.Controls.Add(this.comboBox_scanResolution);
            this.groupBox_Property.Controls.Add(this.comboBox_scanSize);
            this.groupBox_Property.Controls.Add(this.comboBox_scanMode);
            this.groupBox_Property.Controls.Add(this.comboBox_scanSource);
            this.groupBox_Property.Controls.Add(this.label_ScanSize);
            this.groupBox_Property.Controls.Add(this.label_ScanMode);
            this.groupBox_Property.Controls.Add(this.label_ScanSource);
            this.groupBox_Property.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox_Property.Location = new System.Drawing.Point(12, 12);
            this.groupBox_Property.Name = "groupBox_Property";
            this.groupBox_Property.Size = new System.Drawing.Size(900, 270);
            this.groupBox_Property.TabIndex = 1;
            this.groupBox_Property.TabStop = false;
            this.groupBox_Property.Text = "Properties";
            // 
            // label_Resolution
            // 
            this.label_Resolution.AutoSize = true;
            this.label_Resolution.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_Resolution.Location = new System.Drawing.Point(40, 220);
            this.label_Resolution.Name = "label_Resolution";
            this.label_Resolution.Size = new System.Drawing.Size(126, 27);
            this.label_Resolution.TabIndex = 1;
            this.label_Resolution.Text = "Resolution";
            // 
            // comboBox_scanResolution
            // 
            this.comboBox_scanResolution.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox_scanResolution.FormattingEnabled = true;
            this.comboBox_scanResolution.Location = new System.Drawing.Point(454, 212);
            this.comboBox_scanResolution.Name = "comboBox_scanResolution";
            this.comboBox_scanResolution.Size = new System.Drawing.Size(380, 35);
            this.comboBox_scanResolution.TabIndex = 2;
            this.comboBox_scanResolution.SelectedIndexChanged += new System.EventHandler(this.comboBox_scanResolution_SelectedIndexChanged);
            // 
            // comboBox_scanSize
            // 
            this.comboBox_scanSize.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBox_scanSize.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox_scanSize.FormattingEnabled = true;
            this.comboBox_scanSize.Location = new System.Drawing.Point(454, 151);
            this.comboBox_scanSize.Name = "comboBox_scanSize";
            this.comboBox_scanSize.Size = new System.Drawing.Size(380, 36);
            this.comboBox_scanSize.TabIndex = 2;
            this.comboBox_scanSize.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBox_scanSize_DrawItem);
            this.comboBox_scanSize.SelectedIndexChanged += new System.EventHandler(this.comboBox_scanSize_SelectedIndexChanged);
            // 
            // comboBox_scanMode
            // 
            this.comboBox_scanMode.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox_scanMode.FormattingEnabled = true;
            this.comboBox_scanMode.Location = new System.Drawing.Point(454, 92);
            this.comboBox_scanMode.Name = "comboBox_scanMode";
            this.comboBox_scanMode.Size = new System.Drawing.Size(380, 35);
            this.comboBox_scanMode.TabIndex = 2;
            // 
            // comboBox_scanSource
            // 
            this.comboBox_scanSource.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox_scanSource.FormattingEnabled = true;
            this.comboBox_scanSource.Location = new System.Drawing.Point(454, 32);
            this.comboBox_scanSource.Name = "comboBox_scanSource";
            this.comboBox_scanSource.Size = new System.Drawing.Size(380, 35);
            this.comboBox_scanSource.TabIndex = 2;
            this.comboBox_scanSource.SelectedIndexChanged += new System.EventHandler(this.comboBox_scanSource_SelectedIndexChanged);
            // 
            // label_ScanSize
            // 
            this.label_ScanSize.AutoSize = true;
            this.label_ScanSize.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_ScanSize.Location = new System.Drawing.Point(40, 160);
            this.label_ScanSize.Name = "label_ScanSize";
            this.label_ScanSize.Size = new System.Drawing.Size(120, 27);
            this.label_ScanSize.TabIndex = 1;
            this.label_ScanSize.Text = "Scan Size";
            // 
            // label_ScanMode
            // 
            this.label_ScanMode.AutoSize = true;
            this.label_ScanMode.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_ScanMode.Location = new System.Drawing.Point(40, 100);
            this.label_ScanMode.Name = "label_ScanMode";
            this.label_ScanMode.Size = new System.Drawing.Size(133, 27);
            this.label_ScanMode.TabIndex = 1;
            this.label_ScanMode.Text = "Scan Mode";
            // 
            // label_ScanSource
            // 
            this.label_ScanSource.AutoSize = true;
            this.label_ScanSource.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_ScanSource.Location = new System.Drawing.Point(40, 40);
            this.label_ScanSource.Name = "label_ScanSource";
            this.label_ScanSource.Size = new System.Drawing.Size(150, 27);
            this.label_ScanSource.TabIndex = 1;
            this.label_ScanSource.Text = "Scan Source";
            // 
            // Btn_PDFSettingCancel
            // 
            this.Btn_PDFSettingCancel.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Btn_PDFSettingCancel.Location = new System.Drawing.Point(742, 746);
            this.Btn_PDFSettingCancel.Name = "Btn_PDFSettingCancel";
            this.Btn_PDFSettingCancel.Size = new System.Drawing.Size(170, 58);
            this.Btn_PDFSettingCancel.TabIndex = 5;
            this.Btn_PDFSettingCancel.Text = "Cancel";
            this.Btn_PDFSettingCancel.UseVisualStyleBackColor = true;
            this.Btn_PDFSettingCancel.Click += new System.EventHandler(this.Btn_PDFSettingCancel_Click);
            // 
            // Btn_PDFSettingOK
            // 
            this.Btn_PDFSettingOK.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Btn_PDFSettingOK.Location = new System.Drawing.Point(566, 746);
            this.Btn_PDFSettingOK.Name = "Btn_PDFSettingOK";
            this.Btn_PDFSettingOK.Size = new System.Drawing.Size(170, 58);
            this.Btn_PDFSettingOK.TabIndex = 6;
            this.Btn_PDFSettingOK.Text = "OK";
            this.Btn_PDFSettingOK.UseVisualStyleBackColor = true;
            this.Btn_PDFSettingOK.Click += new System.EventHandler(this.Btn_PDFSettingOK_Click);
            // 
            // Btn_PDFSettingDefault
            // 
            this.Btn_PDFSettingDefault.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Btn_PDFSettingDefault.Location = new System.Drawing.Point(12, 746);
            this.Btn_PDFSettingDefault.Name = "Btn_PDFSettingDefault";
            this.Btn_PDFSettingDefault.Size = new System.Drawing.Size(170, 58);
            this.Btn_PDFSettingDefault.TabIndex = 7;
            this.Btn_PDFSettingDefault.Text = "Default";
            this.Btn_PDFSettingDefault.UseVisualStyleBackColor = true;
            this.Btn_PDFSettingDefault.Click += new System.EventHandler(this.Btn_PDFSettingDefault_Click);
            // 
            // groupBox_SaveAs
            // 
            this.groupBox_SaveAs.Controls.Add(this.checkBox_ocrPDF);
            this.groupBox_SaveAs.Controls.Add(this.Btn_PDFSettingBrowser);
            this.groupBox_SaveAs.Controls.Add(this.textFilePath);
            this.groupBox_SaveAs.Controls.Add(this.label_SavePath);
            this.groupBox_SaveAs.Controls.Add(this.comboBox_Lang);
            this.groupBox_SaveAs.Controls.Add(this.label_OCRLang);
            this.groupBox_SaveAs.Controls.Add(this.label5);
            this.groupBox_SaveAs.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox_SaveAs.Location = new System.Drawing.Point(10, 545);
            this.groupBox_SaveAs.Name = "groupBox_SaveAs";
            this.groupBox_SaveAs.Size = new System.Drawing.Size(900, 195);
            this.groupBox_SaveAs.TabIndex = 3;
            this.groupBox_SaveAs.TabStop = false;
            this.groupBox_SaveAs.Text = "Save as";
            // 
            // checkBox_ocrPDF
            // 
            this.checkBox_ocrPDF.AutoSize = true;
            this.checkBox_ocrPDF.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox_ocrPDF.Location = new System.Drawing.Point(45, 85);
            this.checkBox_ocrPDF.Name = "checkBox_ocrPDF";
            this.checkBox_ocrPDF.Size = new System.Drawing.Size(221, 31);
            this.checkBox_ocrPDF.TabIndex = 5;
            this.checkBox_ocrPDF.Text = "Searchable PDF";
            this.checkBox_ocrPDF.UseVisualStyleBackColor = true;
            this.checkBox_ocrPDF.CheckedChanged += new System.EventHandler(this.checkBox_ocrPDF_CheckedChanged);
            // 
            // Btn_PDFSettingBrowser
            // 
            this.Btn_PDFSettingBrowser.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Btn_PDFSettingBrowser.Location = new System.Drawing.Point(726, 38);
            this.Btn_PDFSettingBrowser.Name = "Btn_PDFSettingBrowser";
            this.Btn_PDFSettingBrowser.Size = new System.Drawing.Size(160, 46);
            this.Btn_PDFSettingBrowser.TabIndex = 4;
            this.Btn_PDFSettingBrowser.Text = "Browse";
            this.Btn_PDFSettingBrowser.UseVisualStyleBackColor = true;
            this.Btn_PDFSettingBrowser.Click += new System.EventHandler(this.Btn_PDFSettingBrowser_Click);
            // 
            // textFilePath
            // 
            this.textFilePath.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.textFilePath.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textFilePath.Location = new System.Drawing.Point(340, 41);
            this.textFilePath.Name = "textFilePath";
            this.textFilePath.ReadOnly = true;
            this.textFilePath.Size = new System.Drawing.Size(380, 35);
            this.textFilePath.TabIndex = 3;
            // 
            // label_SavePath
            // 
            this.label_SavePath.AutoSize = true;
            this.label_SavePath.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_SavePath.Location = new System.Drawing.Point(40, 44);
            this.label_SavePath.Name = "label_SavePath";
            this.label_SavePath.Size = new System.Drawing.Size(122, 27);
            this.label_SavePath.TabIndex = 1;
            this.label_SavePath.Text = "Save Path";
            // 
            // comboBox_Lang
            // 
            this.comboBox_Lang.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox_Lang.FormattingEnabled = true;
            this.comboBox_Lang.Location = new System.Drawing.Point(340, 129);
            this.comboBox_Lang.Name = "comboBox_Lang";
            this.comboBox_Lang.Size = new System.Drawing.Size(330, 35);
            this.comboBox_Lang.TabIndex = 2;
            // 
            // label_OCRLang
            // 
            this.label_OCRLang.AutoSize = true;
            this.label_OCRLang.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_OCRLang.Location = new System.Drawing.Point(40, 137);
            this.label_OCRLang.Name = "label_OCRLang";
            this.label_OCRLang.Size = new System.Drawing.Size(180, 27);
            this.label_OCRLang.TabIndex = 1;
            this.label_OCRLang.Text = "OCR Language";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("PMingLiU", 10.125F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label5.Location = new System.Drawing.Point(51, 55);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 27);
            this.label5.TabIndex = 1;
            // 
            // groupBox_Detection
            // 
            this.groupBox_Detection.Controls.Add(this.checkBox_TextEnhance);
            this.groupBox_Detection.Controls.Add(this.checkBox_Deskew);
            this.groupBox_Detection.Controls.Add(this.checkBox_BlankRemoval);
            this.groupBox_Detection.Controls.Add(this.checkBox_MultiFeed);
            this.groupBox_Detection.Font = new System.Drawing.Font("Arimo", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox_Detection.Location = new System.Drawing.Point(10, 288);
            this.groupBox_Detection.Name = "groupBox_Detection";
            this.groupBox_Detection.Size = new System.Drawing.Size(900, 251);
            this.groupBox_Detection.TabIndex = 8;
            this.groupBox_Detection.TabStop = false;
            this.groupBox_Detection.Text = "Detection";
            // 
            // checkBox_Deskew
            // 
            this.checkBox_Deskew.AutoSize = true;
            this.checkBox_Deskew.Location = new System.Drawing.Point(47, 34);
            this.checkBox_Deskew.Name = "checkBox_Deskew";
            this.checkBox_Deskew.Size = new System.Drawing.Size(128, 31);
            this.checkBox_Deskew.TabIndex = 3;
            this.checkBox_Deskew.Text = "Deskew";
            this.checkBox_Deskew.UseVisualStyleBackColor = true;
            // 
            // checkBox_BlankRemoval
            // 
            this.checkBox_BlankRemoval.AutoSize = true;
            this.checkBox_BlankRemoval.Location = new System.Drawing.Point(45, 84);
            this.checkBox_BlankRemoval.Name = "checkBox_BlankRemoval";
            this.checkBox_BlankRemoval.Size = new System.Drawing.Size(268, 31);
            this.checkBox_BlankRemoval.TabIndex = 3;
            this.checkBox_BlankRemoval.Text = "Blank Page Removal";
            this.checkBox_BlankRemoval.UseVisualStyleBackColor = true;
            // 
            // checkBox_MultiFeed
            // 
            this.checkBox_MultiFeed.AutoSize = true;
            this.checkBox_MultiFeed.Location = new System.Drawing.Point(45, 193);
            this.checkBox_MultiFeed.Name = "checkBox_MultiFeed";
            this.checkBox_MultiFeed.Size = new System.Drawing.Size(375, 31);
            this.checkBox_MultiFeed.TabIndex = 3;
            this.checkBox_MultiFeed.Text = "Stop scanning after Multi-Feed";
            this.checkBox_MultiFeed.UseVisualStyleBackColor = true;
            // 
            // checkBox_TextEnhance
            // 
            this.checkBox_TextEnhance.AutoSize = true;
            this.checkBox_TextEnhance.Location = new System.Drawing.Point(45, 140);
            this.checkBox_TextEnhance.Name = "checkBox_TextEnhance";
            this.checkBox_TextEnhance.Size = new System.Drawing.Size(243, 31);
            this.checkBox_TextEnhance.TabIndex = 4;
            this.checkBox_TextEnhance.Text = "Text Enhancement";
            this.checkBox_TextEnhance.UseVisualStyleBackColor = true;
            // 
            // PDFSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(924, 842);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox_Detection);
            this.Controls.Add(this.Btn_PDFSettingCancel);
            this.Controls.Add(this.Btn_PDFSettingOK);
            this.Controls.Add(this.Btn_PDFSettingDefault);
            this.Controls.Add(this.groupBox_SaveAs);
            this.Controls.Add(this.groupBox_Property);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PDFSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDFSetting";
            this.groupBox_Property.ResumeLayout(false);
            this.groupBox_Property.PerformLayout();
            this.groupBox_SaveAs.ResumeLayout(false);
            this.groupBox_SaveAs.PerformLayout();
            this.groupBox_Detection.ResumeLayout(false);
            this.groupBox_Detection.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox_Property;
        private System.Windows.Forms.Label label_Resolution;
        private System.Windows.Forms.ComboBox comboBox_scanResolution;
        private System.Windows.Forms.ComboBox comboBox_scanSize;
        private System.Windows.Forms.ComboBox comboBox_scanMode;
        private System.Windows.Forms.ComboBox comboBox_scanSource;
        private System.Windows.Forms.Label label_ScanSize;
        private System.Windows.Forms.Label label_ScanMode;
        private System.Windows.Forms.Label label_ScanSource;
        private System.Windows.Forms.Button Btn_PDFSettingCancel;
        private System.Windows.Forms.Button Btn_PDFSettingOK;
        protected System.Windows.Forms.Button Btn_PDFSettingDefault;
        private System.Windows.Forms.GroupBox groupBox_SaveAs;
        private System.Windows.Forms.Button Btn_PDFSettingBrowser;
        private System.Windows.Forms.TextBox textFilePath;
        private System.Windows.Forms.Label label_SavePath;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.ComboBox comboBox_Lang;
        private System.Windows.Forms.Label label_OCRLang;
        protected System.Windows.Forms.CheckBox checkBox_ocrPDF;
        private System.Windows.Forms.GroupBox groupBox_Detection;
        private System.Windows.Forms.CheckBox checkBox_Deskew;
        private System.Windows.Forms.CheckBox checkBox_BlankRemoval;
        private System.Windows.Forms.CheckBox checkBox_MultiFeed;
        private System.Windows.Forms.CheckBox checkBox_TextEnhance;
    }
}
