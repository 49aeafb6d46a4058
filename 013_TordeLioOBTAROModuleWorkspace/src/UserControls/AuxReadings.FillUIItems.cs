/*
 * Fills the attribute editors of the auxiliary-readings popup with the stored values of the
 * selected ticket's reading, and sets which actions the user may still take. Values come from
 * properties on the reading object for non-custom reading types, and from typed value lists in
 * ReadingInfo for custom ones. Each value is recorded as a string in _readingsWithValuesDict and
 * checked with IsValueInvalid, and the attribute's ID is added to or removed from that reading's
 * set in _attrDataStatus. Before the fill, the button label, the button handlers and the enabled
 * states are worked out from the type's editable-days window. Afterwards, the control for the view
 * model's edit item gets keyboard focus.
 */
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace TordeLio.OBTAROModule.Workspace.UserControls {
	public partial class AuxReadings : UserControl {
		/// <summary>
		/// Controls found for the view model's edit item are held in cb, fb, tb and dtp until the
		/// focus step after the attribute loop.
		/// </summary>
		private void FillUIItems(object rdng) {
			RadComboBox cb = null;
			ToggleButton fb = null;
			TextBox tb = null;
			DateTimePicker dtp = null;
			FormulaEngineIntegrationObjectBL fbBL = new FormulaEngineIntegrationObjectBL();
			var vm = AttachedProperties.GetWSVM(this);
			var currRdngType = AuxRdngTypes.SelectedItem as ReadingType;			
			// A fill queued for a reading that is no longer the selected one of a selected type (the popup was hidden or its list replaced) does nothing.
			if (currRdngType == null || rdng != TankTkts.SelectedItem) return;
			ReadingInfo readingObj = AttachedProperties.GetReadingObj(this);
			// readingObj is passed by ref, so every lookup below reads the ReadingInfo that this
			// call leaves in readingObj, which is not necessarily the attached instance.
			ConcatCustomReadings(ref readingObj);
			ReadingInfo readinginfo = readingObj;
			DateTime readingClosingDate = AttachedProperties.GetReadingDate(this);
			// A reading with no ReadingID is keyed as -1 in both per-reading dictionaries.
			var currentRdngID = (rdng.GetValueForProperty("ReadingID") != null) ? (long)rdng.GetValueForProperty("ReadingID") : -1;
			var shld_sync = rdng.GetValueForProperty("ShouldSync");
			// An entry is created only when the reading has no ShouldSync value, and the value
			// recording inside the loop only writes to readings that have an entry.
			if (!_readingsWithValuesDict.ContainsKey(currentRdngID) && shld_sync == null) {
				_readingsWithValuesDict.Add(currentRdngID, new Dictionary<long, string>());
			}
			if (_attrDataStatus != null && !_attrDataStatus.ContainsKey(currentRdngID)) {
				AddCurrReadingToValidationDict(currentRdngID, currRdngType);
			}
			object value = null;
			// Only non-custom types (IsCustom 0) carry per-attribute colour codes on the reading
			// itself; custom readings take their colour from each stored value.
			Dictionary<string, byte> colorCodeDict = null;
			if (currRdngType.IsCustom.HasValue && currRdngType.IsCustom.Value == 0) {
				colorCodeDict = (Dictionary<string, byte>)rdng.GetValueForProperty("ColorCodeDict");
			}
			// With no editors bound there is nothing to fill, and no button or focus state
			// changes.
			if (AttrsItemsControl.ItemsSource != null) {
				var attrColl = AttrsItemsControl.ItemsSource.Cast<AttributeGroup>();
				var attrInfoList = new List<AttributeInfo>();
				foreach (var ag in attrColl) {
					attrInfoList.Add(ag.attrInfo);
				}
				// When the window starts from a date attribute rather than ReadingDate or
				// TicketDate, that attribute's ID is resolved into currRdngType first. The window
				// is then measured against that attribute's values across every ticket in the
				// list.
				if (!currRdngType.EditableFromDateAttributeKey.Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) && !currRdngType.EditableFromDateAttributeKey.Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase)) {
					FetchEditableFromDateAttributeID(vm.obtaroData.AllAttrs, ref currRdngType);
					if (currRdngType.EditableDays != null && currRdngType.EditableDays > 0) {
						if (currRdngType.EditableFromDateAttributeID != null && currRdngType.EditableFromDateAttributeID > 0) {
							var dateReadings = readinginfo.CustomReadings.DateReadings.ToList();
							var readingIds = TankTkts.Items.SourceCollection.Cast<CustomReading>().ToList().Select(x => x.ReadingID.Value).ToList();
							var readings = dateReadings.Where(x => x.AttributeID == currRdngType.EditableFromDateAttributeID.Value && readingIds.Contains(x.ReadingID.Value)).ToList();
							DateTime currentSystemDate = DateTime.Now;
							// CompareTo(...) == 1 means today is strictly later than the last
							// editable day, and time of day is dropped on both sides. With
							// EditableDays 3, a date on day D stays editable through D+3 and
							// counts as expired from D+4. One expired reading among all listed
							// tickets is enough.
							bool isExpired = readings != null && readings.Count > 0 && readings.Any(x => x.Value.HasValue && currentSystemDate.Date.CompareTo(x.Value.Value.Date.AddDays((int)currRdngType.EditableDays)) == 1);
							if (isExpired) {
								// The label and the Click handler change together, and only when
								// the label currently shows the other text. This keeps one handler
								// attached per label; removing a handler that is not attached has
								// no effect.
								if (!SaveAndClose.Content.Equals(Properties.Resources.Close_Btn)) {
									SaveAndClose.Content = Properties.Resources.Close_Btn;
									SaveAndClose.Click -= TankPopupClose_Click;
									SaveAndClose.Click += Close_Click;
								}
							} else if (!SaveAndClose.Content.Equals(Properties.Resources.SaveAndClose_Btn)) {
								SaveAndClose.Content = Properties.Resources.SaveAndClose_Btn;
								SaveAndClose.Click -= Close_Click;
								SaveAndClose.Click += TankPopupClose_Click;
							}
						}
					}
				} else {
					// For ReadingDate or TicketDate windows, the same expiry test uses each listed
					// custom reading's ReadingDate.
					if (currRdngType.EditableDays != null && currRdngType.EditableDays > 0) {
						var readingIds = TankTkts.Items.SourceCollection.Cast<CustomReading>().ToList().Select(x => x.ReadingID.Value).ToList();
						var readings = readinginfo.CustomReadings.CustomReadings.Where(x => readingIds.Contains(x.ReadingID.Value)).ToList();
						DateTime currentSystemDate = DateTime.Now;
						bool isExpired = readings != null && readings.Count > 0 && readings.Any(x => currentSystemDate.Date.CompareTo(x.ReadingDate.Date.AddDays((int)currRdngType.EditableDays)) == 1);
						if (isExpired) {
							if (!SaveAndClose.Content.Equals(Properties.Resources.Close_Btn)) {
								SaveAndClose.Content = Properties.Resources.Close_Btn;
								SaveAndClose.Click -= TankPopupClose_Click;
								SaveAndClose.Click += Close_Click;
							}
						} else if (!SaveAndClose.Content.Equals(Properties.Resources.SaveAndClose_Btn)) {
							SaveAndClose.Content = Properties.Resources.SaveAndClose_Btn;
							SaveAndClose.Click -= Close_Click;
							SaveAndClose.Click += TankPopupClose_Click;
						}
					}
				}
				// The OK button is reset to enabled on every fill, so the checks below start from
				// an editable state for this reading.
				OkButton.IsEnabled = true;
				// The row button comes from the selected item's own container. It is null when no
				// ticket is selected or the selected ticket is not realised in the panel.
				var row1 = TankTkts.SelectedItem == null ? null : TankTkts.ItemContainerGenerator.ContainerFromItem(TankTkts.SelectedItem) as System.Windows.UIElement;
				var btn1 = row1 == null ? null : row1.FindChild<Button>();
				// This window is measured from the attached reading date, not from the ticket
				// dates used above. When expired, it disables OK and multi-apply and hides the
				// selected row's button.
				if (currRdngType.EditableFromDateAttributeKey.Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) || currRdngType.EditableFromDateAttributeKey.Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase)) {
					if (currRdngType.EditableDays != null && currRdngType.EditableDays > 0) {
						DateTime currentSystemDate = DateTime.Now;
						if (currentSystemDate.Date.CompareTo(readingClosingDate.Date.AddDays((int)currRdngType.EditableDays)) == 1) {
							OkButton.IsEnabled = false;
							SaveAndApplyOnMultipleObjects.IsEnabled = false;
							if (btn1 != null) btn1.Visibility = System.Windows.Visibility.Collapsed;
						} else {
							OkButton.IsEnabled = true;
							SaveAndApplyOnMultipleObjects.IsEnabled = true;
							if (btn1 != null) btn1.Visibility = System.Windows.Visibility.Visible;
						}						
					}
				}
				// For each attribute the loop reads the stored value and colour, records the
				// value, runs the valid/invalid rules, fills the control whose Tag equals the
				// attribute name, and updates the invalid set. value and color are reset on each
				// pass.
				foreach (var attr in attrInfoList) {
					value = null;
					Brush color = System.Windows.Media.Brushes.Black;
					// For non-custom types the value is read straight off the reading object by
					// attribute name. The colour stays black unless ColorCodeDict has an entry for
					// that name.
					if (currRdngType.IsCustom.HasValue && currRdngType.IsCustom.Value == 0) {
						byte colorCode = 1;
						if (colorCodeDict != null && colorCodeDict.TryGetValue(attr.AttributeName, out colorCode)) {
							color = CommonUtils.GetColorFromCode(colorCode);
						}

						value = rdng.GetValueForProperty(attr.AttributeName);
					} else {
						// For custom types the value is looked up in the list for the attribute's
						// data type, matching both reading ID and attribute ID. No match leaves
						// the value null and the colour black.
						if (attr.AttributeDataType.Equals("int", StringComparison.CurrentCultureIgnoreCase)) {
							var oldIntRdng = readinginfo.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == ((CustomReading)rdng).ReadingID.Value && x.AttributeID.Value == attr.AttributeID.Value);
							if (oldIntRdng != null) {
								if (oldIntRdng.Value.HasValue) value = oldIntRdng.Value.Value;
								color = CommonUtils.GetColorFromCode(oldIntRdng.ColorCode.Value);
							}
						} else if (attr.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase)) {
							var oldDecimalRdng = readinginfo.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == ((CustomReading)rdng).ReadingID.Value && x.AttributeID.Value == attr.AttributeID.Value);
							if (oldDecimalRdng != null) {
								if (oldDecimalRdng.Value.HasValue) {
									// Inch-based units pass the decimal through as a double
									// without rounding.
									bool isInchUnit = !string.IsNullOrWhiteSpace(attr.UnitOfMeasure) && (attr.UnitOfMeasure.Equals("in", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inch", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inch/64", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inches", StringComparison.CurrentCultureIgnoreCase));
									if (isInchUnit) {
										value = (double)oldDecimalRdng.Value;
									} else {
										// Other decimals go through a string round trip and are
										// rounded to Precision digits, away from zero. For
										// example, 2.5 with precision 0 becomes 3, and 1.25 with
										// precision 1 becomes 1.3. A missing or negative Precision
										// leaves the value unrounded.
										double doubleValue = double.MinValue;
										if (!string.IsNullOrWhiteSpace(((double)oldDecimalRdng.Value).ToString())) {
											if (double.TryParse(((double)oldDecimalRdng.Value).ToString(), out doubleValue)) {
												if (attr.Precision.HasValue && attr.Precision.Value >= 0) {
													value = Math.Round(doubleValue, (int)attr.Precision.Value, MidpointRounding.AwayFromZero);
												} else {
													double.TryParse(((double)oldDecimalRdng.Value).ToString(), out doubleValue);
													value = doubleValue;
												}
											}
										}
									}
								}
								color = CommonUtils.GetColorFromCode(oldDecimalRdng.ColorCode.Value);
							}
						} else if (attr.AttributeDataType.Equals("bit", StringComparison.CurrentCultureIgnoreCase)) {
							var oldBitRdng = readinginfo.CustomReadings.BitReadings.FirstOrDefault(x => x.ReadingID.Value == ((CustomReading)rdng).ReadingID.Value && x.AttributeID.Value == attr.AttributeID.Value);
							if (oldBitRdng != null) {
								if (oldBitRdng.Value.HasValue) value = oldBitRdng.Value.Value;
								color = CommonUtils.GetColorFromCode(oldBitRdng.ColorCode.Value);
							}
						} else if (attr.AttributeDataType.Equals("datetime", StringComparison.CurrentCultureIgnoreCase)) {
							var oldDateRdng = readinginfo.CustomReadings.DateReadings.FirstOrDefault(x => x.ReadingID.Value == ((CustomReading)rdng).ReadingID.Value && x.AttributeID.Value == attr.AttributeID.Value);
							if (oldDateRdng != null) {
								if (oldDateRdng.Value != null) {
									value = oldDateRdng.Value.Value;
									// For the attribute that defines the editable window, this
									// reading's own date decides the state. If it is past the
									// window and the reading is not flagged for sync (ShouldSync
									// missing or 0), OK, multi-apply and the row button are turned
									// off; otherwise they are turned on. This can override the
									// state set before the loop.
									if (currRdngType.EditableDays != null && currRdngType.EditableDays > 0) {
										if (currRdngType.EditableFromDateAttributeID != null && currRdngType.EditableFromDateAttributeID > 0) {
											var currentSystemDate = DateTime.Now;
											if (oldDateRdng.AttributeID != null) {
												if (oldDateRdng.AttributeID.Value == currRdngType.EditableFromDateAttributeID) {
													if (currentSystemDate.Date.CompareTo(oldDateRdng.Value.Value.Date.AddDays((int)currRdngType.EditableDays)) == 1 && (shld_sync == null || (((long)shld_sync) == 0))) {
														OkButton.IsEnabled = false;
														SaveAndApplyOnMultipleObjects.IsEnabled = false;
														if (btn1 != null) btn1.Visibility = System.Windows.Visibility.Collapsed;
													} else {
														OkButton.IsEnabled = true;
														SaveAndApplyOnMultipleObjects.IsEnabled = true;
														if (btn1 != null) btn1.Visibility = System.Windows.Visibility.Visible;
													}
												}
											}
										}
									}
								}
								color = CommonUtils.GetColorFromCode(oldDateRdng.ColorCode.Value);
							}
						} else if (attr.AttributeDataType.Equals("nvarchar", StringComparison.CurrentCultureIgnoreCase)) {
							var oldStrRdng = readinginfo.CustomReadings.StringReadings.FirstOrDefault(x => x.ReadingID.Value == ((CustomReading)rdng).ReadingID.Value && x.AttributeID.Value == attr.AttributeID.Value);
							if (oldStrRdng != null) {
								value = oldStrRdng.VALUE;
								color = CommonUtils.GetColorFromCode(oldStrRdng.ColorCode.Value);
							}
						}
					}
					// Stores the value shown for this attribute as a string keyed by attribute ID,
					// or null when there is no value.
					if (_readingsWithValuesDict.ContainsKey(currentRdngID)) {
						if (_readingsWithValuesDict[currentRdngID].ContainsKey(attr.AttributeID.Value)) {
							_readingsWithValuesDict[currentRdngID][attr.AttributeID.Value] = value == null ? null : value.ToString();
						} else {
							_readingsWithValuesDict[currentRdngID].Add(attr.AttributeID.Value, value == null ? null : value.ToString());
						}
					}
					// The valid/invalid rules run once per attribute with the whole attribute
					// list. When the returned flag is set, its second item goes to
					// MarkAttrsEnabledOrDisabled, which acts on the controls in AttrsItemsControl.
					if (vm.IsValidInvalidAttrsEnabled) {
						var fbResponse1 = fbBL.GetInvalidOrValidAttrs(attr, attrInfoList.ToList(), rdng, vm.obtaroData, vm.SelectedStopObject.StopObjectID.Value, vm.ObjReadings, null, currRdngType.IsCustom.Value == 1, vm.SelectedStopObject);
						if (fbResponse1.Item1) {
							MarkAttrsEnabledOrDisabled(fbResponse1.Item2, (CustomReading)rdng, readinginfo, AttrsItemsControl);
						}
					}
					// Each branch finds its control by Tag equal to AttributeName; an attribute
					// with no such control is skipped by that branch.
					if (attr.AttributeTypeName.Equals("Date", StringComparison.CurrentCultureIgnoreCase)) {
						DateTimePicker datePicker = AttrsItemsControl.FindChildByTag<DateTimePicker>(attr.AttributeName);
						if (datePicker != null) {
							// When this attribute is the view model's edit item, its control is
							// kept for the focus step; a later match of the same kind replaces it.
							if (vm != null && vm.eItem != null) {
								if (vm.eItem.AttributeID.HasValue) {
									if (vm.eItem.AttributeID.HasValue) {
										long editAttrID = attr.AttributeID.Value;
										if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
											dtp = datePicker;
										}
									}
								}
							}
							// A valid non-null value removes the attribute ID from this reading's
							// invalid set, and an invalid value adds it once. A null value that
							// passes validation leaves the set as it was. The other editor kinds
							// below repeat this pattern.
							bool isInvalid = IsValueInvalid(attr, datePicker, value, attrInfoList);
							if (value != null && !isInvalid) _attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value);
							if (isInvalid) {
								if (_attrDataStatus.ContainsKey(currentRdngID)) {
									if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value)) {
										_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
									}
								}
							}
							// The picker is set only when the value parses as a DateTime; a null
							// or unparsable value leaves it as it is.
							DateTime d = DateTime.MinValue;
							if (value != null) {
								if (DateTime.TryParse(value.ToString(), out d)) {
									datePicker.SetValueFromObject("Value", d);
									datePicker.Foreground = color;
									datePicker.UpdateLayout();
								}
							}
						}
					} else {
						if (attr.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase) || attr.AttributeTypeName.Equals("Lookup", StringComparison.CurrentCultureIgnoreCase)) {
							RadComboBox rcb = AttrsItemsControl.FindChildByTag<RadComboBox>(attr.AttributeName);
							if (rcb != null) {
								if (vm != null && vm.eItem != null) {
									if (vm.eItem.AttributeID.HasValue) {
										if (vm.eItem.AttributeID.HasValue) {
											long editAttrID = attr.AttributeID.Value;
											if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
												cb = rcb;
											}
										}
									}
								}
								bool isInvalid = IsValueInvalid(attr, rcb, value, attrInfoList);
								if (value != null && !isInvalid) { rcb.ValidationClear(); _attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value); }
								if (isInvalid) {
									if (_attrDataStatus.ContainsKey(currentRdngID)) {
										if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value)) {
											_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
										}
									}
								}
								// A null value sets SelectedValue to -1 rather than leaving the
								// previous selection.
								if (value != null) {
									rcb.SelectedItem = value;
									rcb.SetValueFromObject("SelectedValue", value);
								} else {
									rcb.SetValueFromObject("SelectedValue", -1);
								}
								rcb.Foreground = color;
								rcb.UpdateLayout();
								// An attribute with a parent is enabled only when the parent has
								// an integer reading with a value for this reading; no such
								// reading disables it.
								if (attr.ParentID.Value != 0) {
									var childAttrRdngValue = readinginfo.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == ((CustomReading)rdng).ReadingID.Value && x.AttributeID.Value == attr.ParentID.Value);
									rcb.IsEnabled = childAttrRdngValue != null ? childAttrRdngValue.Value != null : false;
								}
							}
							// Dependent combos (ParentID equal to this attribute's ID) refresh
							// their ItemsSource binding so their lists follow this selection. Any
							// exception, such as a dependent with no combo or no binding, ends the
							// refresh for the remaining dependents and is ignored.
							try {
								var depAttrs = attrInfoList.Where(x => x.ParentID.HasValue && x.ParentID.Value == attr.AttributeID.Value);
								if (depAttrs.Count() > 0) {
									foreach (var depAttr in depAttrs) {
										var rcb_dep = AttrsItemsControl.FindChildByTag<RadComboBox>(depAttr.AttributeName);
										rcb_dep.GetBindingExpression(RadComboBox.ItemsSourceProperty).UpdateTarget();
									}
								}
							} catch (Exception) {
							}
						} else if (attr.AttributeTypeName.Equals("Boolean", StringComparison.CurrentCultureIgnoreCase)) {
							ToggleButton tbtn = AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName);
							if (tbtn != null) {
								if (vm != null && vm.eItem != null) {
									if (vm.eItem.AttributeID.HasValue) {
										if (vm.eItem.AttributeID.HasValue) {
											long editAttrID = attr.AttributeID.Value;
											if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
												fb = tbtn;
											}
										}
									}
								}
								bool isInvalid = IsValueInvalid(attr, tbtn, value, attrInfoList);
								if (value != null && !isInvalid) _attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value);
								if (isInvalid) {
									if (_attrDataStatus.ContainsKey(currentRdngID)) {
										if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value)) {
											// A required Boolean is never added to the invalid set
											// here, even when IsValueInvalid reports it.
											bool isRequiredBoolean = attr.AttributeTypeName.Equals("Boolean") && attr.IsRequired.HasValue && attr.IsRequired.Value.Equals(1L);
											if (!isRequiredBoolean) {
												_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
											}
										}
									}
								}
								// Stored 1 becomes true, any other number becomes false, and null
								// stays null, so IsChecked is set to null.
								if (value != null) {
									value = (Convert.ToInt16(value) == 1) ? true : false;
								}
								tbtn.SetValueFromObject("IsChecked", value);
								tbtn.Foreground = color;
								tbtn.UpdateLayout();
							}
						} else if (attr.AttributeTypeName.Equals("String", StringComparison.CurrentCultureIgnoreCase) && AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName) != null) {
							// A String shown in a text box (AttributeEditorConverter's "text") is filled by the text box branch below.
							ToggleButton tbtn = AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName);
							if (tbtn != null) {
								if (vm != null && vm.eItem != null) {
									if (vm.eItem.AttributeID.HasValue) {
										if (vm.eItem.AttributeID.HasValue) {
											long editAttrID = attr.AttributeID.Value;
											if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
												fb = tbtn;
											}
										}
									}
								}
								// This toggle shows the raw value as its content, set before
								// validation.
								tbtn.SetValueFromObject("Content", value);
								bool isInvalid = IsValueInvalid(attr, tbtn, value, attrInfoList);
								if (value != null && !isInvalid) _attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value);
								if (isInvalid) {
									if (_attrDataStatus.ContainsKey(currentRdngID)) {
										if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value)) {
											_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
										}
									}
								}
								tbtn.Foreground = color;
								tbtn.UpdateLayout();
							}
						} else {
							// The inch and seconds blocks do not end this branch; the
							// TransporterID/PurchaserID check or the text-box fill below still
							// runs for the same attribute.
							if (!string.IsNullOrWhiteSpace(attr.UnitOfMeasure)) {
								if (attr.UnitOfMeasure.Equals("in", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inch", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inch/64", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inches", StringComparison.CurrentCultureIgnoreCase)) {
									ToggleButton tbtn = AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName);
									if (tbtn != null) {
										if (vm != null && vm.eItem != null) {
											if (vm.eItem.AttributeID.HasValue) {
												if (vm.eItem.AttributeID.HasValue) {
													long editAttrID = attr.AttributeID.Value;
													if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
														fb = tbtn;
													}
												}
											}
										}
										bool isInvalid = IsValueInvalid(attr, tbtn, value, attrInfoList);
										if (value != null && !isInvalid) _attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value);
										if (isInvalid) {
											if (_attrDataStatus.ContainsKey(currentRdngID)) {
												if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value)) {
													_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
												}
											}
										}
										decimal d;
										if (value != null) {
											if (decimal.TryParse(value.ToString(), out d)) {
												// Inch values are shown as text from
												// DisplayValueHelper with the "inch" format; a null
												// or unparsable value leaves the content unchanged.
												tbtn.SetValueFromObject("Content", DisplayValueHelper.GetDisplayValue(d, "inch"));
												tbtn.Foreground = color;
												tbtn.UpdateLayout();
											}
										}
									}
								}
							}
							if (!string.IsNullOrWhiteSpace(attr.UnitOfMeasure)) {
								// Unit names are compared after ToUpper, so "Secs", "sec" and
								// "SECONDS" all match.
								if (attr.UnitOfMeasure.ToUpper().Equals("SECS") || attr.UnitOfMeasure.ToUpper().Equals("SEC") || attr.UnitOfMeasure.ToUpper().Equals("SECONDS")) {
									ToggleButton tbtn = AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName);
									if (tbtn != null) {
										if (vm != null && vm.eItem != null) {
											if (vm.eItem.AttributeID.HasValue) {
												if (vm.eItem.AttributeID.HasValue) {
													long editAttrID = attr.AttributeID.Value;
													if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
														fb = tbtn;
													}
												}
											}
										}
										bool isInvalid = IsValueInvalid(attr, tbtn, value, attrInfoList);
										if (value != null && !isInvalid)
											_attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value);
										if (isInvalid) {
											if (_attrDataStatus.ContainsKey(currentRdngID)) {
												if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value))
												{
													_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
												}
											}
										}
										decimal d;
										if (value != null) {
											if (decimal.TryParse(value.ToString(), out d)) {
												// The cast truncates toward zero, so 90.7 is shown
												// as 90 seconds.
												long lngValue = (long)d;
												tbtn.SetValueFromObject("Content", DisplayValueHelper.GetDisplayValue(lngValue, "seconds"));
												tbtn.Foreground = color;
												tbtn.UpdateLayout();
											}
										}
									}
								}
							}
							// These two attribute names always use a combo box, whatever their
							// type name.
							if (attr.AttributeName.Equals("TransporterID", StringComparison.CurrentCultureIgnoreCase) || attr.AttributeName.Equals("PurchaserID", StringComparison.CurrentCultureIgnoreCase)) {
								RadComboBox rcb = AttrsItemsControl.FindChildByTag<RadComboBox>(attr.AttributeName);
								if (rcb != null) {
									if (vm != null && vm.eItem != null) {
										if (vm.eItem.AttributeID.HasValue) {
											if (vm.eItem.AttributeID.HasValue) {
												long editAttrID = attr.AttributeID.Value;
												if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
													cb = rcb;
												}
											}
										}
									}
									// The value must be a boxed long or null for this cast.
									long? selVal = (long?)value;
									bool isInvalid = IsValueInvalid(attr, rcb, selVal, attrInfoList);
									if (value != null && !isInvalid) _attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value);
									if (isInvalid) {
										if (_attrDataStatus.ContainsKey(currentRdngID)) {
											if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value)) {
												_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
											}
										}
									}
									// A null value leaves the combo's selection and colour
									// unchanged.
									if(selVal.HasValue && selVal.HasValue) {
										rcb.SetValueFromObject("SelectedValue", selVal.Value);
										rcb.Foreground = color;
										rcb.UpdateLayout();
									}
								}
							} else {
								TextBox txt = AttrsItemsControl.FindChildByTag<TextBox>(attr.AttributeName);
								if (txt != null) {
									if (vm != null && vm.eItem != null) {
										if (vm.eItem.AttributeID.HasValue) {
											if (vm.eItem.AttributeID.HasValue) {
												long editAttrID = attr.AttributeID.Value;
												if (editAttrID.Equals(vm.eItem.AttributeID.Value)) {
													tb = txt;
												}
											}
										}
									}
									var val = (value == null) ? null : value;
									bool isInvalid = IsValueInvalid(attr, txt, val, attrInfoList);
									if (value != null && !isInvalid) _attrDataStatus[currentRdngID].Remove(attr.AttributeID.Value);
									if (isInvalid) {
										if (_attrDataStatus.ContainsKey(currentRdngID)) {
											if (!_attrDataStatus[currentRdngID].Contains(attr.AttributeID.Value)) {
												_attrDataStatus[currentRdngID].Add(attr.AttributeID.Value);
											}
										}
									}
									// Text is set even when the value is null, which clears what
									// the box showed for the previous reading.
									txt.SetValueFromObject("Text", val);
									txt.Foreground = color;
									txt.UpdateLayout();
								}
							}
						}
					}
				}
				// The whole editor panel is enabled or disabled by IsEditableReadingDay, apart
				// from the button states set above.
				AttrsItemsControl.IsEnabled = IsEditableReadingDay();
				// Initialise Focus on Clicked Attribute on Pop Up Window
				if (vm != null && vm.eItem != null) {
					// Focus is moved only when the edit item's view matches this reading type's
					// EntityViewID. A date picker is preferred, then a combo, then a toggle, then
					// a text box.
					if (vm.eItem.ReadingViewID.HasValue) {
						if (vm.eItem.ReadingViewID.HasValue) {
							long rdngViewId = currRdngType.EntityViewID.Value;
							if (rdngViewId.Equals(vm.eItem.ReadingViewID.Value)) {
								if (dtp != null) {
									Keyboard.Focus(dtp);
								} else if (cb != null) {
									Keyboard.Focus(cb);
								} else if (fb != null) {
									Keyboard.Focus(fb);
								} else if (tb != null) {
									Keyboard.Focus(tb);
								}
								// Clearing eItem makes the focus request one-shot. If the view
								// does not match, eItem is kept for a later fill.
								vm.eItem = null;
							}
						}
					}
				}
			}
		}
	}
}
