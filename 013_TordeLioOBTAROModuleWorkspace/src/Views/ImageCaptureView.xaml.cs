/*
 * A WPF modal window that lets the user pick a webcam, starts a live preview when it loads, and on
 * capture saves one JPEG frame under an Images folder in the working directory. The saved file is
 * then recorded either as an object image pointer (when the request's TicketID is -1) or as a
 * ticket image pointer, and the new record replaces any matching entry in the global in-memory
 * list. Callers open it only through the static Show, which stores the open window in the static
 * inst that the button handlers read. Show returns the dialog result together with the static
 * _imgURL, which is set only after a successful capture.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Utils;


namespace TordeLio.OBTAROModule.Workspace.Views
{
    /// <summary>
    /// Interaction logic for ImageCaptureView.xaml
    /// </summary>
    public partial class ImageCaptureView : Window
    {       
        /// <summary>
        /// Frames are always written as JPEG, which matches the ".jpg" extension built in
        /// captureButton_Click.
        /// </summary>
        private static readonly ImageFormat SAVE_FORMAT = ImageFormat.Jpeg;
        /// <summary>
        /// Read once when the type is initialised, so a later change of the current directory does
        /// not move where images are saved.
        /// </summary>
        private static readonly string OBTARO_INSTALL_DIR = Environment.CurrentDirectory;
        private static readonly string IMAGE_DIR = "Images";
        private static readonly string WIN_FLAG = "WIN";
        private static string _imgURL = null;

        /// <summary>
        /// Holds the single window opened by Show; while it is non-null a second Show call opens
        /// nothing and returns false.
        /// </summary>
        private static ImageCaptureView inst;

        /// <summary>
        /// Both business objects are created fresh on each capture, in whichever branch needs them.
        /// </summary>
        private IObjectImagePointerBL objImgBL;
        private ITicketImagePointerBL tktImgBL;

        public ImageCaptureView()
        {
            InitializeComponent();
            InitializeComboBox();
        }

        private void InitializeComboBox()
        {
            // The combo box lists every capture device the camera control reports; with none,
            // nothing is selected and the capture button stays disabled.
            comboBox.ItemsSource = webCameraControl.GetVideoCaptureDevices();
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedItem = comboBox.Items[0];
            }
        } 

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The capture button is enabled only when a device was added to the selection, not
            // when the selection is cleared.
            captureButton.IsEnabled = e.AddedItems.Count > 0;
            try
            {
                // Switching devices restarts the preview only if one is already running, so the
                // new camera takes over straight away; failures are logged but not shown.
                if (webCameraControl.IsCapturing)
                {
                    webCameraControl.StopCapture();
                    var selectedItem = (WebEye.Controls.Wpf.WebCameraId)comboBox.SelectedItem;
                    webCameraControl.StartCapture(selectedItem);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }

        private void OnStartButtonClick(object sender, RoutedEventArgs e)
        {
            var selectedItem = (WebEye.Controls.Wpf.WebCameraId)comboBox.SelectedItem;
            webCameraControl.StartCapture(selectedItem);
        }

        /// <summary>
        /// Blocks until the dialog closes; the request context becomes the DataContext that
        /// captureButton_Click reads to build the file name and records.
        /// </summary>
        public static Tuple<bool, String> Show(RequestContext rctx)
        {
            bool retVal = false;
            Color ShadowColor = (Color)ColorConverter.ConvertFromString("#bbbbbb");
            DropShadowEffect dropShadowEffect = new DropShadowEffect { Opacity = 0.25, ShadowDepth = 8, BlurRadius = 10, Color = ShadowColor, };
            
            if (inst == null)
            {
                inst = new ImageCaptureView();
                inst.DataContext = rctx;
                inst.Topmost = true;
                inst.Effect = dropShadowEffect;
                inst.ShowDialog();
                // Closing with the title bar leaves DialogResult null, which counts as false here.
                retVal = (inst.DialogResult == true) ? true : false;
                // Clearing inst lets the next Show open a new window.
                inst = null;
            }
            return Tuple.Create<bool, String>(retVal, _imgURL);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (webCameraControl.IsCapturing)
            {
                webCameraControl.StopCapture();
            }

            // Stopping capture before setting DialogResult releases the camera; setting
            // DialogResult closes the modal window so ShowDialog returns.
            inst.DialogResult = false;
        }

        private void captureButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // inst is set only by Show, so this handler works only for a window opened that
                // way.
                var ctx = (RequestContext)inst.DataContext;

                // Joins the context IDs, a binary timestamp and the WIN marker, e.g. route 3, stop
                // 7, object 12, type 2, ticket -1, ticket type 0 gives
                // "3_7_12_2_-1_0_<timestamp>_WIN.jpg"; DateTime.ToBinary on a local time can print
                // as a negative number.
                var fileName = string.Join("_", 
                    new string[] {
                        ctx.RouteID.ToString(),
                        ctx.StopID.ToString(),
                        ctx.StopObjectID.ToString(),
                        ctx.StopObjectTypeID.ToString(),
                        ctx.TicketID.ToString(),
                        ctx.TicketTypeID.ToString(),
                        DateTime.Now.ToBinary().ToString(),
                        WIN_FLAG,
                    }) + ".jpg";

                // CreateDirectory does nothing when the folder already exists, so it is safe to
                // call on every capture.
                Directory.CreateDirectory(Path.Combine(OBTARO_INSTALL_DIR, IMAGE_DIR));
                var imgFilePath = Path.Combine(OBTARO_INSTALL_DIR, IMAGE_DIR, fileName);
                // The frame is grabbed and written before capture stops, so the saved image is the
                // one on screen when the button was pressed.
                webCameraControl.GetCurrentImage().Save(imgFilePath, SAVE_FORMAT);
                webCameraControl.StopCapture();

                // A TicketID of -1 marks a capture for a stop object rather than a ticket.
                if (ctx.TicketID == -1)
                {
                    objImgBL = new ObjectImagePointerBL();

                    // ShouldSync is set to 1 on the new record; FromDate.Value throws when
                    // FromDate is null, which lands in the outer catch and closes the dialog with
                    // false.
                    var objImgPtr = new ObjectImagePointer()
                    {
                        RouteID = ctx.RouteID,
                        StopID = ctx.StopID,
                        StopObjectID = ctx.StopObjectID,
                        StopObjectTypeID = ctx.StopObjectTypeID,
                        StopObjectType = ctx.ObjectType,
                        ImageURL = imgFilePath,
                        ShouldSync = 1,

                        CreatedBy = ctx.UserID,
                        ModifiedBy = ctx.UserID,
                        CreatedOn = ctx.FromDate.Value,
                        ModifiedOn = DateTime.Now
                    };
                    var objImgPtrResult = objImgBL.Create(objImgPtr);

                    if (objImgPtrResult.Success == false)
                    {
                        Logger.Log("Error occurred while saving the image --> " + objImgPtrResult.Message + objImgPtrResult.ToString(), System.Diagnostics.EventLogEntryType.Information);
                        CustomMessageBoxView.Show(Properties.Resources.WSDP_SaveImageFailErrTxt, Properties.Resources.Alert_Btn, System.Windows.MessageBoxButton.OKCancel, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                        inst.DialogResult = false;
                        return;
                    }
                    else 
                    {
                        //update the Image Ptr in Global Data Structure
                        if (OBTARODataWrapper.obtaroDataGlobalObj != null && OBTARODataWrapper.obtaroDataGlobalObj.LocalStopObjectImagePointers != null)
                        {
                            // Replaces the first pointer for the same stop object and object type,
                            // compared case-insensitively, so the list keeps at most one new entry
                            // per object; an entry with a null StopObjectID makes Value throw.
                            var f = OBTARODataWrapper.obtaroDataGlobalObj.LocalStopObjectImagePointers.Where(x => x.StopObjectID.Value.Equals(objImgPtr.StopObjectID) 
                                && x.StopObjectType.Equals(objImgPtr.StopObjectType, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                            if (f != null)
                            {
                                OBTARODataWrapper.obtaroDataGlobalObj.LocalStopObjectImagePointers.Remove(f);
                            }

                            // The record returned by Create is added rather than the local object,
                            // so it carries whatever the business layer filled in.
                            OBTARODataWrapper.obtaroDataGlobalObj.LocalStopObjectImagePointers.Add(objImgPtrResult.Result);
                        }

                        Logger.Log("Image saved successfully -- " + imgFilePath, System.Diagnostics.EventLogEntryType.Information);
                        CustomMessageBoxView.Show(Properties.Resources.WSDP_ImageSavedTxt, Properties.Resources.Notification_Hdr, System.Windows.MessageBoxButton.OKCancel, Properties.Resources.WSDP_Ok_Btn, 5, Properties.Resources.Cancel_Btn);
                    }
                }
                else
                {
                    tktImgBL = new TicketImagePointerBL();
                    // Unlike object images, ticket pointers also carry the ticket number, type and
                    // the request's FromDate as TicketDate.
                    var tktImgPtr = new TicketImagePointer()
                    {
                        RouteID = ctx.RouteID,
                        StopID = ctx.StopID,
                        StopObjectID = ctx.StopObjectID,
                        StopObjectTypeID = ctx.StopObjectTypeID,
                        StopObjectType = ctx.ObjectType,
                        TicketID = ctx.TicketID,
                        TicketNumber = ctx.TicketNumber,
                        TicketTypeID = ctx.TicketTypeID,
                        TicketType = ctx.TicketType,
                        ImageURL = imgFilePath,
                        TicketDate = ctx.FromDate.Value,
                        ShouldSync = 1,

                        CreatedBy = ctx.UserID,
                        ModifiedBy = ctx.UserID,
                        CreatedOn = ctx.FromDate.Value,
                        ModifiedOn = DateTime.Now
                    };
                    var tktImgPtrResult = tktImgBL.Create(tktImgPtr);

                    if (tktImgPtrResult.Success == false)
                    {
                        Logger.Log("Error occurred while saving the image --> " + tktImgPtrResult.Message + tktImgPtrResult.ToString(), System.Diagnostics.EventLogEntryType.Information);
                        CustomMessageBoxView.Show(Properties.Resources.WSDP_SaveImageFailErrTxt, Properties.Resources.Alert_Btn, System.Windows.MessageBoxButton.OKCancel, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                        inst.DialogResult = false;
                        return;
                    }
                    else
                    {
                        //update the Image Ptr in Global Data Structure
                        if (OBTARODataWrapper.obtaroDataGlobalObj != null && OBTARODataWrapper.obtaroDataGlobalObj.LocalTicketImagePointers != null)
                        {
                            // Ticket pointers are matched on ticket ID and on the calendar day of
                            // TicketDate, ignoring the time, so one ticket can keep separate
                            // images for different days.
                            var f = OBTARODataWrapper.obtaroDataGlobalObj.LocalTicketImagePointers.Where(x => x.TicketID.Value.Equals(tktImgPtr.TicketID) && x.TicketDate.Value.Date.Equals(tktImgPtr.TicketDate.Value.Date)).FirstOrDefault();
                            if (f != null)
                            {
                                OBTARODataWrapper.obtaroDataGlobalObj.LocalTicketImagePointers.Remove(f);
                            }

                            OBTARODataWrapper.obtaroDataGlobalObj.LocalTicketImagePointers.Add(tktImgPtrResult.Result);
                        }

                        Logger.Log("Image saved successfully -- " + imgFilePath, System.Diagnostics.EventLogEntryType.Information);
                        CustomMessageBoxView.Show(Properties.Resources.WSDP_ImageSavedTxt, Properties.Resources.Notification_Hdr, System.Windows.MessageBoxButton.OKCancel, Properties.Resources.WSDP_Ok_Btn, 5, Properties.Resources.Cancel_Btn);
                    }
                }

                // This runs only on the success path of Create. The dialog then closes with true
                // once the file exists.
                _imgURL = imgFilePath;
                inst.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Any exception, from saving the file, building the records or updating the global
                // lists, ends here with a logged message, an alert and a false dialog result.
                Logger.Log("Failed to save image --- " + ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                CustomMessageBoxView.Show(Properties.Resources.WSDP_SaveImageFailErrTxt, Properties.Resources.Alert_Btn, System.Windows.MessageBoxButton.OKCancel, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                inst.DialogResult = false;
            }
        }

        /// <summary>
        /// The preview starts with whatever device InitializeComboBox selected, the first one
        /// listed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = (WebEye.Controls.Wpf.WebCameraId)comboBox.SelectedItem;
                webCameraControl.StartCapture(selectedItem);
            }
            catch (Exception ex) 
            {
                // If starting the camera fails the user gets an alert and the window stays open,
                // so another device can be picked and started with the start button.
                CustomMessageBoxView.Show(Properties.Resources.WSDP_CameraStartFailedErrMsg, Properties.Resources.Alert_Btn, System.Windows.MessageBoxButton.OKCancel,
                    Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                Logger.Log("Exception while starting camera --> " + ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }
    }
}
