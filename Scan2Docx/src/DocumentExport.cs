using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;

namespace Scan2Docx{
	/// <summary>
	/// Provides methods to export image file types.
	/// </summary>
	public static class DocumentExport{
		/// <summary>
		/// Path to the temporary folder that stores the scanned images.
		/// </summary>
		public static string TempPath { get; set; }
		
		/// <summary>
		/// Opens FolderDialog to select a path to save the exported documents.
		/// </summary>
		/// <param name="parent">Parent control.</param>
		/// <returns>DialogResult.</returns>
		public static DialogResult SelectFolder(Control parent){
			_folderDialog = new FolderBrowserDialog();
			
			_folderDialog.Description = _folderDialogTitle;
			_folderDialog.SelectedPath = _rootFolder;
			
			return _folderDialog.ShowDialog(parent);
		}
		
		/// <summary>
		/// Path of the folder, that will be used to save all exported documents.
		/// </summary>
		public static string SelectedPath{
			// Valid only after SelectFolder has created the dialog.
			get{ return _folderDialog.SelectedPath; }
		}
		
		/// <summary>
		/// Opens SaveFileDialog to select a path and file to save.
		/// </summary>
		/// <param name="t">Save dialog type (default: IMAGE).</param>
		/// <returns>DialogResult.</returns>
		public static DialogResult SelectFilePath(eDocumentType t = eDocumentType.IMAGE){
			_fileDialog = new SaveFileDialog();
			
			if(t == eDocumentType.IMAGE){
				_fileDialog.DefaultExt = "jpg";
				_fileDialog.Filter = "Jpeg (*.jpg)|*.jpg| Bmp (*.bmp)|*.bmp | Png (*.png)|*.png | Tiff (*.tiff)|*.tiff";
			}
			else if(t == eDocumentType.RTF){
				_fileDialog.DefaultExt = "rtf";
				_fileDialog.Filter = "rtf (*.rtf) |*.rtf";
			}
			else if(t == eDocumentType.PDF){
				_fileDialog.DefaultExt = "pdf";
				_fileDialog.Filter = "pdf (*.pdf)|*.pdf";
			}
			_fileDialog.AddExtension = true;
			_fileDialog.RestoreDirectory = true;
			_fileDialog.Title = _fileDialogTitle;
			_fileDialog.InitialDirectory = @"C:/";
			return _fileDialog.ShowDialog();
		}
		
		/// <summary>
		/// Path and name of the selected document.
		/// </summary>
		public static string FileName{
			// Valid only after SelectFilePath has created the dialog.
			get{ return _fileDialog.FileName; }
		}

		/// <summary>
		/// Saves items to a foldder.
		/// </summary>
		/// <param name="parent">Parent control.</param>
		/// <param name="items">Images to be saved.</param>
		/// <param name="folder">Folder path, images will be saved to.</param>
		/// <param name="format">Image format.</param>
		/// <param name="quality">Image quality.</param>
		/// <param name="useCustomFilename">Use custom filename instead of the default one.</param>
		/// <param name="imgPrefix">Image filename prefix.</param>
		/// <param name="imgIndex">Image filename index length.</param>
		public static void SaveItems(Control parent, List<VerticalImageStrip2.ImageItem> items, string folder, eImageFormat format, long quality, bool useCustomFilename, string imgPrefix, int imgIndex){
			ProgressWindow win = new ProgressWindow(items.Count);
			win.TopLevel = true;
			
			new Thread(delegate() {
				// While true, every existing target prompts the user. Ignore sets it false, and
				// later existing files are overwritten without asking.
				bool askBeforeOverwrite = true;
				bool overWriteAll = false;
				int count = 0;
				
				foreach(VerticalImageStrip2.ImageItem item in items){
					// The progress window belongs to the UI thread, so it is updated only through
					// Invoke.
					parent.Invoke(new Action(delegate() { win.Info = item.Name; }));
					
					//Jpeg, Png, etc.
					if(item.Extension == ".jpg" || item.Extension == ".png" || item.Extension == ".bmp" || item.Extension == ".tiff"){
						string path = Path.Combine(TempPath, item.Name + item.Extension);
						
						// A missing temp file is skipped without advancing the progress count or
						// the file index.
						if(!File.Exists(path)) continue;
						
						// The bitmap holds the source file open until it is disposed in the
						// finally block.
						Bitmap bmp = new Bitmap(path);
						try{
							string newFile;
							// The extension comes from the enum name, for example prefix "scan",
							// index 3 and JPEG give "scan_3.jpeg".
							if(useCustomFilename) newFile = Path.Combine(folder, imgPrefix+"_"+imgIndex+ "."+format.ToString().ToLower());
							else newFile = Path.Combine(folder, item.Name + "." + format.ToString().ToLower());
							// This is remembered as the starting folder for the next SelectFolder
							// call.
							_rootFolder = Path.GetDirectoryName(newFile);
							
							if( askBeforeOverwrite && File.Exists(newFile) ){
								SaveWarning warningDlg = new SaveWarning(path,newFile);
								parent.Invoke(new Action(delegate() {
								                         	warningDlg.ShowDialog(parent);
								                         }));
								// Cancel leaves the loop, and the finally block still disposes the
								// bitmap. No keeps the existing file and saves nothing for this
								// item; count and imgIndex still advance, as for a saved item.
								if(warningDlg.Result == DialogResult.Cancel) break;
								else if(warningDlg.Result == DialogResult.Ignore) askBeforeOverwrite = false;
								else if(warningDlg.Result == DialogResult.No) newFile = null;
							}
							
							if(newFile != null) SaveImage(bmp, newFile, quality);
						}
						finally {
							if (bmp != null){
								bmp.Dispose();
							}
						}
					}
					else{
						string path = Path.Combine(TempPath, item.Name + item.Extension);
						string newFile;
						
						if(useCustomFilename) newFile = Path.Combine(folder, imgPrefix+"_"+imgIndex+ item.Extension);
						else newFile = Path.Combine(folder, item.Name + item.Extension);
						if(File.Exists(path)){
							// With overwrite false, File.Copy throws IOException when the target
							// exists, which raises the prompt. After Ignore, overWriteAll is true
							// and later copies replace files silently.
							try{ File.Copy(path, newFile, overWriteAll); }
							catch(IOException){
								SaveWarning warningDlg = new SaveWarning(path, newFile, item.Icon);
								parent.Invoke(new Action(delegate() {
								                         	warningDlg.ShowDialog(parent);
								                         }));
								if(warningDlg.Result == DialogResult.Cancel) break;
								else if(warningDlg.Result == DialogResult.Ignore) overWriteAll = true;
								else if(warningDlg.Result == DialogResult.No) newFile = null;
								if(newFile != null){
									try{ File.Copy(path, newFile, true); }
									catch{ MessageBox.Show("Failed to save " + item.Name + item.Extension +"."); }
								}
							}
							catch{
								MessageBox.Show("Failed to save " + item.Name + item.Extension +".");
							}
						}
					}
					count++;
					imgIndex++;
					parent.Invoke(new Action(delegate() { win.Value = count; }));
					
					// Cancellation is checked only between items, so the current item always
					// finishes first.
					if(win.isCanceled){
						parent.Invoke(new Action(delegate() { win.Close(); }));
						return;
					}
				}
				parent.Invoke(new Action(delegate() { win.Close(); }));
			}).Start();
			// ShowDialog blocks here but keeps pumping messages, so the worker thread's
			// parent.Invoke calls still run on the UI thread; the worker closes the window, which
			// returns control.
			win.ShowDialog(parent);
			
		}

		/// <summary>
		/// Saves a image file.
		/// </summary>
		/// <param name="image">Image to be saved.</param>
		/// <param name="filename">Path of the image file.</param>
		/// <param name="quality">Image quality.</param>
		public static void SaveImage(Image image, string filename, long quality){
			string ext = Path.GetExtension(filename);
			// Any extension other than .bmp, .png or .tiff, including ".jpeg" and ".jpg", is saved
			// as JPEG with the given quality.
			eImageFormat format = eImageFormat.JPEG;
			
			if(ext == ".bmp") format = eImageFormat.BMP;
			else if(ext == ".png") format = eImageFormat.PNG;
			else if(ext == ".tiff") format = eImageFormat.TIFF;
				
			try{
				switch(format){
					case eImageFormat.PNG:
						image.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
						break;
						
					case eImageFormat.JPEG:
						EncoderParameter encoderParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
        				ImageCodecInfo[] codecsInfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
        
				        EncoderParameters codecParameters = new System.Drawing.Imaging.EncoderParameters(1);
				        
				        codecParameters.Param[0] = encoderParameter;

				        // Single throws if there is not exactly one JPEG encoder. The catch below
				        // reports that as a save error.
				        image.Save(filename, codecsInfo.Single(i => i.MimeType == "image/jpeg"), codecParameters);
				        WriteJpegResolution(filename, image);
						break;
						
					case eImageFormat.BMP:
						image.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
						break;
						
					case eImageFormat.TIFF:
						image.Save(filename, System.Drawing.Imaging.ImageFormat.Tiff);
						break;
				}
			}
			catch(Exception){
				MessageBox.Show(string.Format(_saveError, filename));
			}
		}
		
		/// <summary>
		/// Writes the image's resolution into the JFIF header of the JPEG file, which Mono's
		/// encoder leaves without one.
		/// </summary>
		/// <param name="filename">Path of the JPEG file.</param>
		/// <param name="image">Image whose resolution is written.</param>
		internal static void WriteJpegResolution(string filename, Image image){
			using(FileStream file = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite)){
				byte[] header = new byte[11];
				file.Read(header, 0, 11);
				if(System.Text.Encoding.ASCII.GetString(header, 6, 4) != "JFIF") return;
				int x = (int)Math.Round(image.HorizontalResolution), y = (int)Math.Round(image.VerticalResolution);
				file.Position = 13;
				file.Write(new byte[] { 1, (byte)(x >> 8), (byte)x, (byte)(y >> 8), (byte)y }, 0, 5);
			}
		}
		
		/// <summary>
		/// Used to set rootfolder.
		/// </summary>
		static string _rootFolder;
		
		static SaveFileDialog _fileDialog;
		
		static FolderBrowserDialog _folderDialog;
		
		private static string _folderDialogTitle = LocalizationManager.GetString("Strings_SaveImageDirDialog");
		private static string _fileDialogTitle = LocalizationManager.GetString("Strings_SaveImageFileDialog");
		private static string _saveError = LocalizationManager.GetString("PDFDocument_saveError");
		
		/// <summary>
		/// Types that can be exported
		/// </summary>
		public enum eDocumentType{
			IMAGE, RTF, PDF
		}
		
		/// <summary>
		/// Image formats that are supported.
		/// </summary>
		public enum eImageFormat{
			PNG,JPEG,TIFF,BMP
		}
	}
}
