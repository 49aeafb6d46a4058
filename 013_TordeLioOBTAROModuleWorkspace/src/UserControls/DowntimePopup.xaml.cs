/*
 * Edits one reading's downtime, shown as hours and minutes, together with a reason, a sub-reason
 * and comments, inside a popup. FillPopupValues gathers the workspace view model, the attribute
 * and the reading from attached properties and DataContext, and loads the downtime attribute
 * metadata. It then decides which fields are shown and required, and loads stored values either
 * from the reading's custom-reading lists or from reflected properties on the reading object. It
 * finishes by taking a snapshot of what it displayed. saveValues checks limits and required
 * fields, writes back through the same two paths, marks the input as manual, recalculates
 * formulas, updates the toggle button text and closes the popup. Saving runs on OK, or when the
 * control is hidden with values that differ from the snapshot, unless Cancel was clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for Downtime Popup
    /// </summary>
    public partial class DowntimePopup : UserControl
    {
        /// <summary>
        /// Sub-reason metadata taken from PickListData; FillSubReasons narrows it to entries whose
        /// ParentMetaDataID matches the selected reason.
        /// </summary>
        public IEnumerable<MetaData> DTSubReasons;
        /// <summary>
        /// Attributes of the reading type whose lower-cased name contains "downtime". It stays null
        /// until a fetch succeeds, so the fill and save steps retry the fetch while it is null.
        /// </summary>
        private IEnumerable<AttributeInfo> DTAttributeInfos;
        /// <summary>
        /// Every attribute of the reading type. It is used to find the parent attribute that
        /// narrows the reason list.
        /// </summary>
        private IEnumerable<AttributeInfo> AllAttrs;
        /// <summary>
        /// Mirrors the comments grid visibility after a fill. Both loading and saving skip a field
        /// whose flag is set.
        /// </summary>
        private bool isCommentsCollapsed = false;
        private bool isReasonsCollapsed = false;
        private bool isSubReasonsCollapsed = false;
        /// <summary>
        /// Starts true, so the reason counts as required until metadata has been read.
        /// </summary>
        private bool isReasonReqd = true;
        private bool isSubReasonReqd = false;
        private bool isCommentsReqd = false;
        /// <summary>
        /// Keeps the LayoutUpdated handler from filling more than once.
        /// </summary>
        private bool loadedAlready = false;
        /// <summary>
        /// Snapshot strings taken at the end of FillPopupValues. validateField compares the current
        /// control values against them when the control is hidden.
        /// </summary>
        private string hrs;
        private string min;
        private string reason;
        private string subreason;
        private string comments;
        private AttributeInfo attr;
        /// <summary>
        /// Reading container from the ReadingObj attached property; saveValues casts it to
        /// ReadingInfo to reach its custom-reading lists.
        /// </summary>
        private object fullRdngs;
        /// <summary>
        /// The DataContext reading row. Its properties are read and written by name through
        /// ObjReflectionHelper.
        /// </summary>
        private object readingObj;
        /// <summary>
        /// Enclosing Popup. When it is null, saveValues skips formula recalculation and the button
        /// update, and the popup is not closed.
        /// </summary>
        Popup parentPopup;
        WorkspaceViewViewModel wsvm;
        /// <summary>
        /// Set by Cancel so that the hide which follows does not save. Each fill resets it.
        /// </summary>
        private bool isCloseClicked = false;


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public DowntimePopup()
        {
            InitializeComponent();
            // Each showing refills the fields, and each hiding may save changed values.
            IsVisibleChanged += DowntimePopup_IsVisibleChanged;

            DTSubReasons = PickListData.DowntimeSubReasons;

            // LayoutUpdated fires on every layout pass, so the checks below limit it to one fill
            // made before Loaded, once the control has a nonzero size.
            this.LayoutUpdated += (o, e) =>
                                  {
                                      if (!loadedAlready && !IsLoaded)
                                      {
                                          if (ActualHeight > 0 || ActualWidth > 0)
                                          {
                                              FillPopupValues();

                                              loadedAlready = true;
                                          }
                                      }
                                  };
        }

        void DowntimePopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The control became visible: reload the values and take a fresh snapshot.
            if ((bool)e.NewValue == true)
            {
                FillPopupValues();
            }
            // The control was hidden without Cancel. Any field that differs from its snapshot
            // triggers a save; if a check in saveValues fails, it only sets ErrorLabel and
            // returns.
            if ((bool)e.OldValue == true && isCloseClicked == false)
            {
                if (validateField(hrs, HoursBox.Text) || validateField(min, MinutesBox.Text)
                    || validateField(reason, DTRCombo.SelectedValue) || validateField(subreason, DTSRCombo.SelectedValue) || validateField(comments, DTComments.Text))
                {
                    saveValues();
                }
            }
        }

        /// <summary>
        /// Returns true when the current value differs from the snapshot. With a null snapshot, any
        /// non-null value with non-empty text counts as a change. With a non-null snapshot, the
        /// current value's text is compared to it. A null current value never counts. Example:
        /// snapshot "2" with box "3" gives true; a null snapshot with a null combo value gives
        /// false. The snapshot is cast to string, so it must be a string or null.
        /// </summary>
        private bool validateField(object defaultVal, object changedVal)
        {
            bool retVal = false;
            if (defaultVal == null && changedVal != null && !(changedVal.ToString().Equals("")))
            {
                retVal = true;
            }
            else if (defaultVal != null && changedVal != null && !changedVal.ToString().Equals((string)defaultVal))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Reads the attached workspace model, attribute and reading, then works out which fields
        /// to show and which are required. It loads the stored downtime and records the snapshot
        /// used for change detection. It runs from the first layout pass and at each showing, which
        /// also clears Cancel's flag.
        /// </summary>
        private void FillPopupValues()
        {
            isCloseClicked = false;
            wsvm = AttachedProperties.GetWSVM(this);
            attr = AttachedProperties.GetAttributeInfo(this);
            parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            readingObj = DataContext;

            var rsnPicks = new List<PickList>();
            // Picklists are keyed by the pair (ReadingTypeID, EntityViewID), so both IDs on attr
            // must have values.
            var picks = wsvm.ReadingTypeToPicklists[new Tuple<long, long>(attr.ReadingTypeID.Value, attr.EntityViewID.Value)];
            if (picks != null)
            {
                // Only picklists whose MetaDataName contains "downtimereason", ignoring case, can
                // fill the reason combo.
                rsnPicks = picks.Where(a => a.MetaDataName.ToLower().Contains("downtimereason")).ToList();
            }

            var r = AttachedProperties.GetReadingObj(this);
            fullRdngs = r;

            if (this.DTAttributeInfos == null)
            {
                // The fetch happens only while no metadata is held, so one successful load serves
                // every later showing of this control.
                var result = new AttributeInfoBL().GetManyByReadingType(new RequestContext() { ReadingTypeID = attr.ReadingTypeID, ReadingViewID = attr.EntityViewID });
                if (result.Success)
                {
                    // AllAttrs is stored only here. The Where filter is deferred and re-runs over
                    // the result each time it is enumerated.
                    this.DTAttributeInfos = result.Result.Where(x => x.AttributeName.ToLower().Contains("downtime"));
                    this.AllAttrs = result.Result;
                }
            }

            // Without attr or metadata, the fields are left as they are and only the snapshot
            // below is taken.
            if (attr != null && this.DTAttributeInfos != null)
            {
                var durMins = DTAttributeInfos.FirstOrDefault(x => x.AttributeTypeName.Equals("Decimal", StringComparison.CurrentCultureIgnoreCase) && x.AttributeName.ToLower().Equals(attr.AttributeName.ToLower()));

                // Each lookup takes the first attribute whose name contains the marker.
                var commAttr = DTAttributeInfos.FirstOrDefault(x => x.AttributeName.ToLower().Contains("downtimecomments"));
                var reasonAttr = DTAttributeInfos.FirstOrDefault(x => x.AttributeName.ToLower().Contains("downtimereason"));
                var subreasonAttr = DTAttributeInfos.FirstOrDefault(x => x.AttributeName.ToLower().Contains("downtimesubreason"));

                // A grid is hidden when its attribute is missing, or when IsSelected is null or 0.
                if (commAttr == null || !commAttr.IsSelected.HasValue || commAttr.IsSelected.Value.Equals(0))
                {
                    DTCGrid.Visibility = Visibility.Collapsed;
                }
                if (reasonAttr == null || !reasonAttr.IsSelected.HasValue || reasonAttr.IsSelected.Value.Equals(0))
                {
                    DTRGrid.Visibility = Visibility.Collapsed;
                }
                if (subreasonAttr == null || !subreasonAttr.IsSelected.HasValue || subreasonAttr.IsSelected.Value.Equals(0))
                {
                    DTSRGrid.Visibility = Visibility.Collapsed;
                }

                // A field is required only when its attribute's IsRequired equals 1.
                isReasonReqd = reasonAttr != null && reasonAttr.IsRequired.HasValue && reasonAttr.IsRequired.Value.Equals(1);
                isSubReasonReqd = subreasonAttr != null && subreasonAttr.IsRequired.HasValue && subreasonAttr.IsRequired.Value.Equals(1);
                isCommentsReqd = commAttr != null && commAttr.IsRequired.HasValue && commAttr.IsRequired.Value.Equals(1);

                ReasonsReqdLabel.Visibility = isReasonReqd ? Visibility.Visible : Visibility.Collapsed;
                SRReqdLabel.Visibility = isSubReasonReqd ? Visibility.Visible : Visibility.Collapsed;
                CommentsReqdLabel.Visibility = isCommentsReqd ? Visibility.Visible : Visibility.Collapsed;

                // These flags are cached from the grids and drive which fields are loaded here and
                // written in saveValues.
                isCommentsCollapsed = DTCGrid.Visibility == Visibility.Collapsed;
                isReasonsCollapsed = DTRGrid.Visibility == Visibility.Collapsed;
                isSubReasonsCollapsed = DTSRGrid.Visibility == Visibility.Collapsed;

                // Defaults used when nothing is stored. The duration value is treated as seconds,
                // as the split into hours below shows.
                double mins = 0;
                int selRsn = 0; int selSubRsn = 0; string comments = "";

                // Custom attributes that are not listed in CoreReadingsWithCustomAttributes keep
                // their values in the reading's custom-reading lists. All others are read from
                // properties of the reading object.
                if (attr.IsCustom.HasValue && attr.IsCustom.Value == 1 && !wsvm.CoreReadingsWithCustomAttributes.Contains(attr.AttributeEntityName))
                {
                    if (r != null && r.CustomReadings != null)
                    {
                        // The reading row must expose a ReadingID that unboxes to long.
                        long readingID = (long)ObjReflectionHelper.GetValueForProperty(this.readingObj, "ReadingID");

                        // The branches are tested in order, so an attribute matching more than one
                        // test is handled by the first. The Decimal attribute named like attr
                        // holds the duration.
                        foreach (var attribute in this.DTAttributeInfos)
                        {
                            if (attribute.AttributeTypeName.Equals("Decimal", StringComparison.CurrentCultureIgnoreCase) && attribute.AttributeName.ToLower().Equals(attr.AttributeName.ToLower()))
                            {
                                // Readings are matched on both ReadingID and AttributeID.
                                var decimalRdng = r.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (decimalRdng != null)
                                {
                                    if (decimalRdng.Value.HasValue)
                                        mins = decimalRdng.Value.Value;
                                }
                            }
                            else if (!isCommentsCollapsed && (attribute.AttributeTypeName.Equals("String", StringComparison.CurrentCultureIgnoreCase) || attribute.AttributeTypeName.Equals("nvarchar", StringComparison.CurrentCultureIgnoreCase)) && attribute.AttributeName.ToLower().Contains("downtimecomments"))
                            {
                                var commRdng = r.CustomReadings.StringReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (commRdng != null && commRdng.VALUE != null)
                                    comments = commRdng.VALUE;
                            }
                            else if (!isReasonsCollapsed && attribute.AttributeName.ToLower().Contains("downtimereason"))
                            {
                                // this block added for P1FS-4 to filter the reasons based on cause
                                if (attribute.ParentID.HasValue)
                                {
                                    // When the reason attribute has a parent attribute, the
                                    // parent's stored integer narrows rsnPicks to picklists whose
                                    // ParentMetaDataID equals it. Picklists without a
                                    // ParentMetaDataID are dropped. For example, a stored parent
                                    // value of 7 keeps only picks with ParentMetaDataID 7.
                                    if (attribute.ParentID.HasValue && this.AllAttrs != null)
                                    {
                                        var parentAttr = this.AllAttrs.FirstOrDefault(x => x.AttributeID.Value == attribute.ParentID.Value);

                                        if (parentAttr != null)
                                        {
                                            var parAttrValRdng = r.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == parentAttr.AttributeID.Value);
                                            if (parAttrValRdng != null)
                                            {
                                                if (parAttrValRdng.Value.HasValue)
                                                {
                                                    rsnPicks = rsnPicks.Where(x => { if (x.PickLists.ParentMetaDataID.HasValue) { if (x.PickLists.ParentMetaDataID.HasValue) return x.PickLists.ParentMetaDataID.Value == parAttrValRdng.Value.Value; } return false; }).ToList();
                                                }
                                            }
                                        }
                                    }
                                }

                                // The stored integer reading for the reason attribute is the
                                // selected reason ID.
                                var selRsnRdng = r.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (selRsnRdng != null)
                                {
                                    if (selRsnRdng.Value.HasValue)
                                        selRsn = (int)selRsnRdng.Value.Value;
                                }

                            }
                            else if (!isSubReasonsCollapsed && attribute.AttributeName.ToLower().Contains("downtimesubreason"))
                            {
                                var selSubRsnRdng = r.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (selSubRsnRdng != null)
                                {
                                    if (selSubRsnRdng.Value.HasValue)
                                        selSubRsn = (int)selSubRsnRdng.Value.Value;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In the property path, the parent filter uses the attribute named exactly
                    // "downtimereasonid".
                    var dtRsnAttr = DTAttributeInfos.FirstOrDefault(x => x.AttributeName.ToLower().Equals("downtimereasonid"));
                    if (dtRsnAttr != null)
                    {
                        if (dtRsnAttr.ParentID.HasValue)
                        {
                            if (dtRsnAttr.ParentID.HasValue)
                            {
                                var parentAttr = AllAttrs.FirstOrDefault(x => x.AttributeID.Value.Equals(dtRsnAttr.ParentID.Value));
                                if (parentAttr != null)
                                {
                                    // The parent's value is read from the property named after the
                                    // parent attribute. Convert.ToInt32 turns a null into 0, which
                                    // keeps only picks whose parent ID is 0.
                                    var parVal = Convert.ToInt32(ObjReflectionHelper.GetValueForProperty(readingObj, parentAttr.AttributeName));
                                    rsnPicks = rsnPicks.Where(x => { if (x.PickLists.ParentMetaDataID.HasValue) { if (x.PickLists.ParentMetaDataID.HasValue) return x.PickLists.ParentMetaDataID.Value == parVal; } return false; }).ToList();
                                }
                            }
                        }
                    }

                    mins = Convert.ToDouble(ObjReflectionHelper.GetValueForProperty(readingObj, "DownTime"));
                    if (!isReasonsCollapsed)
                        selRsn = Convert.ToInt32(ObjReflectionHelper.GetValueForProperty(readingObj, "DownTimeReasonID"));
                    if (!isSubReasonsCollapsed)
                        selSubRsn = Convert.ToInt32(ObjReflectionHelper.GetValueForProperty(readingObj, "DownTimeSubReasonID"));
                    if (!isCommentsCollapsed)
                        comments = Convert.ToString(ObjReflectionHelper.GetValueForProperty(readingObj, "DownTimeComments"));
                }

                // Clears any message left over from an earlier failed save.
                ErrorLabel.Content = string.Empty;
                // Example: 5430 seconds gives hours (int)(5430 / 3600) = 1, and minutes (5430 %
                // 3600) / 60 = 30.5. Minutes can be fractional, rounded to 4 places with midpoints
                // away from zero.
                HoursBox.Text = ((int)(mins / 3600)).ToString();
                MinutesBox.Text = (Math.Round((mins % 3600) / 60, 4, MidpointRounding.AwayFromZero)).ToString();
                if (!isReasonsCollapsed)
                {
                    // The items source is assigned before the selected value so that the value can
                    // be matched against the filtered list.
                    DTRCombo.ItemsSource = rsnPicks;
                    DTRCombo.SelectedValue = selRsn;
                }
                if (!isSubReasonsCollapsed)
                {
                    // Sub-reasons are filtered by the reason just selected before the stored
                    // sub-reason is selected.
                    FillSubReasons();
                    DTSRCombo.SelectedValue = selSubRsn;
                }
                if (!isCommentsCollapsed)
                    DTComments.Text = Convert.ToString(comments);
            }

            // The snapshot is taken after the controls are filled, so only edits made after this
            // point count as changes. Combo values are kept as text.
            hrs = HoursBox.Text;
            min = MinutesBox.Text;
            reason = (DTRCombo.SelectedValue == null) ? null : DTRCombo.SelectedValue.ToString();
            subreason = (DTSRCombo.SelectedValue == null) ? null : DTSRCombo.SelectedValue.ToString();
            comments = DTComments.Text;

            HoursBox.Focus();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Ok Event Handler
        /// </summary>
        private void DT_Click(object sender, RoutedEventArgs e)
        {
            saveValues();
        }

        private void saveValues()
        {
            // The as-cast yields null for anything that is not a ReadingInfo, and the
            // custom-reading writes are then skipped.
            var rdngs = fullRdngs as ReadingInfo;

            var shouldSync = ObjReflectionHelper.GetValueForProperty(readingObj, "ShouldSync");

            // This runs before the checks below, so it stays set even when one of them returns
            // early.
            ObjReflectionHelper.SetValueFromObject(readingObj, "IsCompleted", 1);

            // Blank boxes become "0" so that the conversions below get numeric text.
            if (string.IsNullOrWhiteSpace(HoursBox.Text))
            {
                HoursBox.Text = "0";
            }
            if (string.IsNullOrWhiteSpace(MinutesBox.Text))
            {
                MinutesBox.Text = "0";
            }
            // Downtime is stored in seconds. Example: hours "1" and minutes "30.5" give 3600 +
            // Convert.ToInt32(1830.0) = 5430. Convert.ToInt32 rounds fractional seconds to the
            // nearest integer. Typed input is limited to digits by IntegerValidationTextBox.
            int downtime = Convert.ToInt32(HoursBox.Text) * 3600 + Convert.ToInt32(Convert.ToDecimal(MinutesBox.Text) * 60);
            var rsnID = DTRCombo.SelectedValue;
            var subRsnID = DTSRCombo.SelectedValue;
            var comms = DTComments.Text;


            // Metadata may still be unloaded if the fill step had not run or its fetch failed. A
            // failed fetch here leaves DTAttributeInfos null, and the limit checks below are skipped.
            if (this.DTAttributeInfos == null)
            {
                var result = new AttributeInfoBL().GetManyByReadingType(new RequestContext() { ReadingTypeID = attr.ReadingTypeID, ReadingViewID = attr.EntityViewID });
                if (result.Success)
                {
                    this.DTAttributeInfos = result.Result.Where(x => x.AttributeName.ToLower().Contains("downtime"));
                }
            }

            // Only a Decimal attribute named "DownTime" (ignoring case) that has a MaxValue is
            // checked. Example: MaxValue 3600 with downtime 5430 sets the limit message and stops
            // the save.
            if (DTAttributeInfos != null && DTAttributeInfos.Any(x => { if (x.AttributeTypeName.Equals("Decimal", StringComparison.CurrentCultureIgnoreCase) && x.AttributeName.Equals("DownTime", StringComparison.CurrentCultureIgnoreCase)) { var t = (double)downtime; return (x.MaxValue ?? 0) < t && x.MaxValue.HasValue; } return false; }))
            {
                ErrorLabel.Content = Properties.Resources.WSDP_DTLimitExceedTxt;
                return;
            }

            // The minimum check follows the same rule: it fails when MinValue is set and the
            // seconds fall below it.
            if (DTAttributeInfos != null && DTAttributeInfos.Any(x => { if (x.AttributeTypeName.Equals("Decimal", StringComparison.CurrentCultureIgnoreCase) && x.AttributeName.Equals("DownTime", StringComparison.CurrentCultureIgnoreCase)) { var t = (double)downtime; return (x.MinValue ?? 0) > t && x.MinValue.HasValue; } return false; }))
            {
                ErrorLabel.Content = Properties.Resources.WSDP_DTLessThanMinTxt;
                return;
            }

            // A reason is demanded only when its grid is shown, it is required, downtime is above
            // zero, and nothing is selected or the list is empty. A zero downtime skips this
            // check.
            if ((!isReasonsCollapsed && isReasonReqd) && !string.IsNullOrWhiteSpace(Convert.ToString(downtime)) && downtime > 0 && ((DTRCombo.SelectedItem == null) || DTRCombo.Items.Count == 0))
            {
                ErrorLabel.Content = Properties.Resources.WSDP_DTEnterDTReasonTxt;
                return;
            }

            if ((!isSubReasonsCollapsed && isSubReasonReqd) && !string.IsNullOrWhiteSpace(Convert.ToString(downtime)) && downtime > 0 && ((DTSRCombo.SelectedItem == null) || DTSRCombo.Items.Count == 0))
            {
                ErrorLabel.Content = Properties.Resources.WSDP_DTEnterDTSubReasonTxt;
                return;
            }

            // Whitespace-only comments count as missing when comments are required.
            if ((!isCommentsCollapsed && isCommentsReqd) && !string.IsNullOrWhiteSpace(Convert.ToString(downtime)) && downtime > 0 && string.IsNullOrWhiteSpace(Convert.ToString(comms)))
            {
                ErrorLabel.Content = Properties.Resources.WSDP_DTCommentTxt;
                return;
            }
            // Values are written back only when metadata is loaded. Otherwise the method goes
            // straight to the input-method update and closing.
            if (this.DTAttributeInfos != null)
                if (attr.IsCustom.HasValue && attr.IsCustom.Value == 1 && !wsvm.CoreReadingsWithCustomAttributes.Contains(attr.AttributeEntityName))
                {
                    if (rdngs != null && rdngs.CustomReadings != null)
                    {
                        long readingID = (long)ObjReflectionHelper.GetValueForProperty(this.readingObj, "ReadingID");

                        foreach (var attribute in this.DTAttributeInfos)
                        {
                            // An existing duration reading is updated; otherwise a new one with
                            // CustomReading 0 is appended. Both get ColorCode 4.
                            if (attribute.AttributeTypeName.Equals("Decimal", StringComparison.CurrentCultureIgnoreCase) && attribute.AttributeName.ToLower().Equals(attr.AttributeName.ToLower()))
                            {
                                var decimalRdng = rdngs.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (decimalRdng != null)
                                {
                                    decimalRdng.Value = Convert.ToDouble(downtime);
                                    decimalRdng.ColorCode = 4;
                                }
                                else
                                {
                                    decimalRdng = new DecimalReading()
                                    {
                                        ReadingID = readingID,
                                        CustomReading = 0,
                                        AttributeID = attribute.AttributeID,
                                        Value = Convert.ToDouble(downtime),
                                        ColorCode = 4
                                    };
                                    rdngs.CustomReadings.DecimalReadings.Add(decimalRdng);
                                }
                            }
                            else if (!isCommentsCollapsed && (attribute.AttributeTypeName.Equals("String", StringComparison.CurrentCultureIgnoreCase) || attribute.AttributeTypeName.Equals("nvarchar", StringComparison.CurrentCultureIgnoreCase)) && attribute.AttributeName.ToLower().Contains("downtimecomments"))
                            {
                                var commRdng = rdngs.CustomReadings.StringReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (commRdng != null)
                                {
                                    commRdng.VALUE = comms;
                                    commRdng.ColorCode = 4;
                                }
                                else
                                {
                                    commRdng = new StringReading()
                                    {
                                        ReadingID = readingID,
                                        CustomReading = 0,
                                        AttributeID = attribute.AttributeID,
                                        VALUE = comms,
                                        ColorCode = 4
                                    };

                                    rdngs.CustomReadings.StringReadings.Add(commRdng);
                                }
                            }
                            else if (!isReasonsCollapsed && attribute.AttributeName.ToLower().Contains("downtimereason"))
                            {
                                // An existing reason reading is set to null when nothing is
                                // selected. A new reading is added only when a reason is selected.
                                var selRsnRdng = rdngs.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (selRsnRdng != null)
                                {
                                    if (rsnID != null)
                                        selRsnRdng.Value = Convert.ToInt64(rsnID);
                                    else
                                        selRsnRdng.Value = null;
                                    selRsnRdng.ColorCode = 4;
                                }
                                else if (rsnID != null)
                                {
                                    selRsnRdng = new IntegerReading()
                                    {
                                        ReadingID = readingID,
                                        CustomReading = 0,
                                        AttributeID = attribute.AttributeID,
                                        Value = Convert.ToInt64(rsnID),
                                        ColorCode = 4
                                    };

                                    rdngs.CustomReadings.IntegerReadings.Add(selRsnRdng);
                                }
                            }
                            else if (!isSubReasonsCollapsed && attribute.AttributeName.ToLower().Contains("downtimesubreason"))
                            {
                                // Convert.ToInt64 turns a null sub-reason selection into 0, so an
                                // empty selection is stored as 0 rather than null.
                                var selSubRsnRdng = rdngs.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == readingID && x.AttributeID.Value == attribute.AttributeID.Value);
                                if (selSubRsnRdng != null)
                                {
                                    selSubRsnRdng.Value = Convert.ToInt64(subRsnID);
                                    selSubRsnRdng.ColorCode = 4;
                                }
                                else
                                {
                                    selSubRsnRdng = new IntegerReading()
                                    {
                                        ReadingID = readingID,
                                        CustomReading = 0,
                                        AttributeID = attribute.AttributeID,
                                        Value = Convert.ToInt64(subRsnID),
                                        ColorCode = 4
                                    };

                                    rdngs.CustomReadings.IntegerReadings.Add(selSubRsnRdng);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The property path writes seconds to DownTime and stores the combo values as
                    // they are. Hidden fields keep their previous values.
                    ObjReflectionHelper.SetValueFromObject(readingObj, "DownTime", downtime);
                    if (!isReasonsCollapsed)
                        ObjReflectionHelper.SetValueFromObject(readingObj, "DownTimeReasonID", rsnID);
                    if (!isSubReasonsCollapsed)
                        ObjReflectionHelper.SetValueFromObject(readingObj, "DownTimeSubReasonID", subRsnID);
                    if (!isCommentsCollapsed)
                        ObjReflectionHelper.SetValueFromObject(readingObj, "DownTimeComments", comms);

                    // The ColorCodeDict property must be a Dictionary<string, byte>. All four
                    // downtime keys get 4, including those of hidden fields.
                    var colorCodes = ObjReflectionHelper.GetValueForProperty(readingObj, "ColorCodeDict");
                    if (colorCodes != null)
                    {
                        ((Dictionary<string, byte>)colorCodes)["DownTime"] = 4;
                        ((Dictionary<string, byte>)colorCodes)["DownTimeReasonID"] = 4;
                        ((Dictionary<string, byte>)colorCodes)["DownTimeSubReasonID"] = 4;
                        ((Dictionary<string, byte>)colorCodes)["DownTimeComments"] = 4;
                    }
                }
            // First throws InvalidOperationException when DataInputMeta has no entry named
            // "manual".
            var dtOriginID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;

            ObjReflectionHelper.SetValueFromObject(readingObj, "Datainputmethodid", dtOriginID);

            if (parentPopup != null)
            {
                // The toggle button is looked up by the name "DTButton" under the popup's parent.
                var toggleBtn = VisualTreeHelpers.FindChild<ToggleButton>(parentPopup.Parent, "DTButton");
                // ShouldSync is captured before formula recalculation and written back afterwards,
                // but it is then set to 1 in every case.
                var ss = ObjReflectionHelper.GetValueForProperty(readingObj, "ShouldSync");

                // Calculated formulas are refreshed for this reading and attribute within the
                // items control that holds the toggle button.
                FormulaCalculationHelper.UpdateCalculatedFormulas(readingObj, attr,
                                                                  VisualTreeHelpers.FindAncestor<ItemsControl>(toggleBtn),
                                                                  wsvm.obtaroData, null, false, null, wsvm.SelectedStopObject);

                if (string.IsNullOrWhiteSpace(HoursBox.Text))
                {
                    HoursBox.Text = "0";
                }
                if (string.IsNullOrWhiteSpace(MinutesBox.Text))
                {
                    MinutesBox.Text = "0";
                }
                if (toggleBtn != null)
                {
                    ObjReflectionHelper.SetValueFromObject(readingObj, "ShouldSync", ss);

                    // The button shows zero-padded hours and minutes. Example: "1" and "30.5" give
                    // "01:30", because Convert.ToInt64 rounds 30.5 to the even value 30.
                    toggleBtn.Content = Convert.ToInt64(HoursBox.Text).ToString("D2") + ":" + Convert.ToInt64(Convert.ToDecimal(MinutesBox.Text)).ToString("D2");
                }
                ObjReflectionHelper.SetValueFromObject(readingObj, "ShouldSync", 1);

                // Closing hides the control and raises IsVisibleChanged. The snapshot is not
                // refreshed here, so values that differ from it lead that handler to call
                // saveValues again.
                MoveAway();
            }



        }

        private void DTRCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the reason changes, the sub-reason list is refiltered, unless the sub-reason
            // grid is hidden.
            if (!isSubReasonsCollapsed)
                FillSubReasons();
        }

        private void FillSubReasons()
        {
            // Sub-reasons are matched by ParentMetaDataID to the selected reason parsed as Int64;
            // for example, reason 12 shows the sub-reasons whose parent is 12. With no match, the
            // combo is disabled and its selection cleared. With no reason selected, the combo is
            // only disabled, and its items and selection stay as they were.
            if (DTRCombo.SelectedValue != null && this.DTSubReasons != null)
            {
                var selSubRsns = this.DTSubReasons.Where(a => a.ParentMetaDataID.Value.Equals(Int64.Parse(DTRCombo.SelectedValue.ToString())));

                if (selSubRsns != null && selSubRsns.Count() > 0)
                {
                    DTSRCombo.IsEnabled = true;
                    DTSRCombo.ItemsSource = selSubRsns;

                }
                else
                {
                    DTSRCombo.IsEnabled = false;
                    DTSRCombo.SelectedIndex = -1;
                }
            }
            else
            {
                DTSRCombo.IsEnabled = false;
            }
        }

        /// <summary>
        /// Cancel Event Handler
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Set before closing, so the hide handler skips the automatic save.
            isCloseClicked = true;
            MoveAway();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This path does not set isCloseClicked, so the following hide still compares values
            // and may save.
            MoveAway();
        }
        #endregion
        #region Private Methods

        private void MoveAway()
        {
            // Without an enclosing popup there is nothing to close. After closing, focus returns
            // to the toggle button if one is found.
            if (this.parentPopup != null)
            {
                var toggleBtn = VisualTreeHelpers.FindChild<ToggleButton>(this.parentPopup.Parent, "DTButton");
                this.parentPopup.IsOpen = false;
                if (toggleBtn != null)
                {
                    toggleBtn.Focus();
                }
            }
        }


        private void IntegerValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a character other than 0-9 is rejected. This blocks the
            // decimal point and minus sign as well. Whitespace-only text is not checked.
            Regex regex = new Regex("[^0-9]+");
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                e.Handled = regex.IsMatch(e.Text);
            }
        }

        /// <summary>
        /// Prevents Scroll of the background Grid
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Marking the routed event handled keeps it from reaching handlers on ancestor
            // elements.
            e.Handled = true;
        }


        private void OnTBLostFocus(object sender, RoutedEventArgs e)
        {
            // The text colour follows the reading's DataInputMethodID. The sender must be a
            // TextBox.
            var dataInputMethodID = ObjReflectionHelper.GetValueForProperty(DataContext, "DataInputMethodID");
            if (dataInputMethodID != null)
                (sender as TextBox).Foreground = GetColorCode(dataInputMethodID);
        }

        private void OnCBLostFocus(object sender, RoutedEventArgs e)
        {
            // Same as OnTBLostFocus, for the Telerik RadComboBox.
            var dataInputMethodID = ObjReflectionHelper.GetValueForProperty(DataContext, "DataInputMethodID");
            if (dataInputMethodID != null)
                (sender as Telerik.Windows.Controls.RadComboBox).Foreground = GetColorCode(dataInputMethodID);
        }

        private SolidColorBrush GetColorCode(object dataInputMethodID)
        {
            // The ID is matched against DataInputMeta by MetaDataID and name, checked in the order
            // manual, carryforward, scada. Each match returns a fixed brush parsed from its hex
            // string, and no match gives Brushes.Pink. Equals on the boxed ID matches only when
            // its type equals the MetaDataID value type.
            if (PickListData.DataInputMeta.Any(x => dataInputMethodID.Equals(x.MetaDataID.Value) && x.MetaDataName.Equals("manual", StringComparison.InvariantCultureIgnoreCase)))
            {
                return new BrushConverter().ConvertFrom("#FF8000") as SolidColorBrush;
            }
            if (PickListData.DataInputMeta.Any(x => dataInputMethodID.Equals(x.MetaDataID.Value) && x.MetaDataName.Equals("carryforward", StringComparison.InvariantCultureIgnoreCase)))
            {
                return new BrushConverter().ConvertFrom("#034FD3") as SolidColorBrush;
            }
            if (PickListData.DataInputMeta.Any(x => dataInputMethodID.Equals(x.MetaDataID.Value) && x.MetaDataName.Equals("scada", StringComparison.InvariantCultureIgnoreCase)))
            {
                return new BrushConverter().ConvertFrom("#1A9C0A") as SolidColorBrush;
            }
            return Brushes.Pink;
        }

        private void DowntimeGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // When Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+Enter is recognised here.
            Key keyPressed = e.Key == Key.System ? e.SystemKey : e.Key;
            if (keyPressed == Key.Tab)
            {
                // Tab moves to the next element and Shift+Tab to the previous one. The event is
                // marked handled so that default tab handling does not move focus a second time.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            if (keyPressed == Key.Return)
            {
                // Enter moves forward and Alt+Enter moves back, so Enter never reaches the default
                // button or the text box.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                {
                    e.Handled = true;
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
        #endregion
    }
}
