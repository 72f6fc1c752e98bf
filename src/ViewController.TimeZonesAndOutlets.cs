/*
 * Adjusts a pair of start and end timestamps by a time zone's offset, and handles the wizard's
 * Back, Browse and Buy buttons together with the interface outlets and action bindings.
 * GetTimeZoneOffset reads the zone either from a 'TZID:' line in a block (flag 1) or as raw text
 * (flag 2). It then tries in turn a written (UTC±hh:mm) or UTC±hh:mm offset, a system zone id left
 * after stripping that offset, and the zone text as a system id, and it rewrites both strings only
 * if some stage succeeds. When a stage's lookup fails, it falls back to an X-ENTOURAGE-CFTIMEZONE
 * value or to GetTimeZoneID's name table. BackButtonClick steps TabView back one page and restores
 * that page's button state, and BrowseButtonClick keeps DestPathField and strDestFilePathTab3 on
 * the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Diagnostics;
using AppKit;
using Foundation;
using System.Timers;
using CoreFoundation;
using System.Runtime.CompilerServices;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		#region TimeZoneFunctions
		/// <summary>
		/// Returns true and overwrites sTime and eTime when any stage sets bOffsetAvailable. It
		/// returns false and leaves both strings as passed when no stage succeeds or when a step
		/// outside the per-stage catches throws, because the outer catch swallows everything. Both
		/// inputs must be at least 19 characters laid out as yyyy-MM-ddTHH:mm:ss, and the
		/// separators are not checked. With flag 1, tz is a block holding a 'TZID:' line; with flag
		/// 2, tz is the zone text itself; any other flag leaves the zone empty, so the call returns
		/// false.
		/// </summary>
		private static bool GetTimeZoneOffset(string tz, ref string sTime, ref string eTime, int flag)
		{
			try
			{
				bool bOffsetAvailable = false;

				// Fixed positions: year 0–3, month 5–6, day 8–9, hour 11–12, minute 14–15, second
				// 17–18. A shorter string or a non-digit field throws, and the call returns false.
				string temp1 = sTime.Substring(0, 4); int year1 = int.Parse(temp1);
				string temp2 = sTime.Substring(5, 2); int month1 = int.Parse(temp2);
				string temp3 = sTime.Substring(8, 2); int day1 = int.Parse(temp3);
				string temp4 = sTime.Substring(11, 2); int hour1 = int.Parse(temp4);
				string temp5 = sTime.Substring(14, 2); int min1 = int.Parse(temp5);
				string temp6 = sTime.Substring(17, 2); int sec1 = int.Parse(temp6);

				string temp11 = eTime.Substring(0, 4); int year2 = int.Parse(temp11);
				string temp12 = eTime.Substring(5, 2); int month2 = int.Parse(temp12);
				string temp13 = eTime.Substring(8, 2); int day2 = int.Parse(temp13);
				string temp14 = eTime.Substring(11, 2); int hour2 = int.Parse(temp14);
				string temp15 = eTime.Substring(14, 2); int min2 = int.Parse(temp15);
				string temp16 = eTime.Substring(17, 2); int sec2 = int.Parse(temp16);

				// Both values have Kind Unspecified. An impossible field, such as month 13 or hour
				// 25, makes the constructor throw, and the call returns false.
				DateTime dt1 = new DateTime(year1, month1, day1, hour1, min1, sec1);
				DateTime dt2 = new DateTime(year2, month2, day2, hour2, min2, sec2);

				// These placeholders are written out only when bOffsetAvailable is true, and every
				// place that sets that flag has already assigned both st and et.
				DateTime st = DateTime.Now;
				DateTime et = DateTime.Now;

				int callout = -1;

				string tempTimeZone = string.Empty;

				if (flag == 1)//timezone
				{
					// A missing 'TZID:' leaves callout at -1, and IndexOf with a negative start
					// throws. A missing newline gives Substring a negative length. Either way the
					// outer catch returns false. 'TZID:Europe/Paris' followed by a line break
					// yields 'Europe/Paris' once trimmed.
					callout = tz.IndexOf("TZID:");
					int callout2 = tz.IndexOf("\n", callout);
					tempTimeZone = tz.Substring(callout + 5, callout2 - callout - 5);//5 is the length of "TZID:"
					tempTimeZone = tempTimeZone.Trim();
				}

				if (flag == 2)//raw timezone
				{
					tempTimeZone = tz;
				}

				//acquire timezone offset
				if (tempTimeZone.Length > 0)
				{
					// Plain UTC needs no shift, so the method returns true at once and leaves
					// sTime and eTime untouched.
					if (tempTimeZone == "UTC" || tempTimeZone == "(UTC)")
					{
						bOffsetAvailable = true;
						return bOffsetAvailable;
					}

					// The stages below run one after another and never return early. Each stage
					// that succeeds overwrites st and et, so the last successful one decides the
					// output. tempTimeZone is edited in place, so later stages see only what
					// earlier ones left of it.
					callout = tempTimeZone.IndexOf("(UTC");

					//(UTC-xx:xx)
					if (callout != -1)
					{
						try
						{
							try
							{
								// Strips the four characters '(UTC', keeping the sign, digits and
								// closing parenthesis that follow.
								tempTimeZone = tempTimeZone.Remove(callout, 4);
								tempTimeZone = tempTimeZone.TrimStart();
							}
							catch
							{//continue without op
							}

							// Length 7 means only the offset and ')' remain: '(UTC+05:30)' becomes
							// '+05:30)', with the sign at 0, hours at 1–2 and minutes at 4–5. A
							// zone behind UTC is shifted forward, so 10:00 at -08:00 becomes
							// 18:00, while 10:00 at +05:30 becomes 04:30.
							if (tempTimeZone.Length == 7)//-08:00 or +03:00
							{
								string sign = tempTimeZone.Substring(0, 1);
								string hours = tempTimeZone.Substring(1, 2);
								string min = tempTimeZone.Substring(4, 2);

								int hours2 = int.Parse(hours);
								int min3 = 0;//minute

								if (min != "00")
								{
									min3 = int.Parse(min);
								}

								if (sign == "-")
								{
									TimeSpan ts = new TimeSpan(hours2, min3, 0);
									st = dt1.Add(ts);
									et = dt2.Add(ts);
									bOffsetAvailable = true;
								}

								if (sign == "+")
								{
									TimeSpan ts = new TimeSpan(hours2, min3, 0);
									st = dt1.Subtract(ts);
									et = dt2.Subtract(ts);
									bOffsetAvailable = true;
								}
							}
							else
							{
								// Longer text such as '(UTC-08:00) Pacific Time' is now '-08:00)
								// Pacific Time'. callout still points where the removed '(UTC'
								// stood, so removing 7 characters there drops '-08:00)' and leaves
								// 'Pacific Time'.
								tempTimeZone = tempTimeZone.Remove(callout, 7);
								tempTimeZone = tempTimeZone.Trim();

								if (tempTimeZone.Length > 0)
								{
									try
									{
										// FindSystemTimeZoneById throws for a name that is not a
										// known system id, which sends control to the fallbacks.
										// ConvertTime treats these Unspecified-kind values as
										// machine-local time and converts them into the found
										// zone.
										TimeZoneInfo dstz = TimeZoneInfo.FindSystemTimeZoneById(tempTimeZone);
										st = TimeZoneInfo.ConvertTime(dt1, dstz); //sdtime
										et = TimeZoneInfo.ConvertTime(dt2, dstz);
										bOffsetAvailable = true;
									}
									//If exception occurs, alternative method(using TimeZoneList) will be used.
									catch
									{
										// Fallback order: for a TZID block, the
										// X-ENTOURAGE-CFTIMEZONE value is tried first, and the
										// name table is used only if that attempt throws. For raw
										// text the name table is used directly. If either
										// Entourage header is missing or the value is blank,
										// nothing throws, so flag 1 does not reach the name table
										// in that case.
										string tempOSTimeZone = null;
										
										if (flag == 1)
										{
											try
											{
												int callout2 = tz.IndexOf("X-ENTOURAGE-CFTIMEZONE:");
												int callout3 = tz.IndexOf("X-ENTOURAGE-TZID:");
												if (callout2 != -1 && callout3 != -1)
												{
													// The value starts 23 characters past the start of
													// the CFTIMEZONE marker, just after its colon, and
													// ends two characters before the X-ENTOURAGE-TZID
													// marker. If the TZID marker comes first, the length
													// is negative, Substring throws, and the name-table
													// fallback runs.
													string sSubstring = tz.Substring(callout2 + 23, callout3 - (callout2 + 25)); //23 is len of X-ENT..CF...:

													sSubstring = sSubstring.Trim();
													if (sSubstring.Length > 0)
													{
														TimeZoneInfo tzinfo = TimeZoneInfo.FindSystemTimeZoneById(sSubstring);
														st = TimeZoneInfo.ConvertTime(dt1, tzinfo); //sdtime
														et = TimeZoneInfo.ConvertTime(dt2, tzinfo);
														bOffsetAvailable = true;
													}
												}
											}
											catch //try again
											{//with UTC-xx:xx or wildcard

												try
												{
													// A null or empty result means no table entry
													// matched, and this stage leaves st and et as they
													// were.
													tempOSTimeZone = GetTimeZoneID(tempTimeZone);
													if (tempOSTimeZone != null && tempOSTimeZone.Length > 0)
													{
														TimeZoneInfo dtzinfo = TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone);
														st = TimeZoneInfo.ConvertTime(dt1, dtzinfo); //sdtime
														et = TimeZoneInfo.ConvertTime(dt2, dtzinfo);
														bOffsetAvailable = true;
													}
												}
												catch
												{
												}
											}
										}
										else//for timeZone old method
										{
											try
											{
												tempOSTimeZone = GetTimeZoneID(tempTimeZone);
												if (tempOSTimeZone != null && tempOSTimeZone.Length > 0)
												{
													TimeZoneInfo dtzinfo = TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone);
													st = TimeZoneInfo.ConvertTime(dt1, dtzinfo); //sdtime
													et = TimeZoneInfo.ConvertTime(dt2, dtzinfo);
													bOffsetAvailable = true;
												}
											}
											catch 
											{
											}
										}
									}
								}
							}
						}
						catch
						{
						}
					}

					// This is a second pass over whatever the first pass left. Text such as
					// 'UTC-08:00', written without a parenthesis, arrives here intact. After the
					// '(UTC' handling, 'UTC' is gone unless the text contained it a second time.
					callout = tempTimeZone.IndexOf("UTC");

					if (callout != -1)
					{
						try
						{
							tempTimeZone = tempTimeZone.Remove(callout, 3);
							tempTimeZone = tempTimeZone.TrimStart();

							// 'UTC-08:00' minus 'UTC' leaves '-08:00', length 6. It is parsed and
							// applied the same way as the parenthesised form, just without the
							// trailing ')'.
							if (tempTimeZone.Length == 6)//-08:00 or +03:00
							{
								string sign = tempTimeZone.Substring(0, 1);
								string hours = tempTimeZone.Substring(1, 2);
								string min = tempTimeZone.Substring(4, 2);

								int hours2 = int.Parse(hours);
								int min3 = 0;//minute

								if (min != "00")
								{
									min3 = int.Parse(min);
								}

								if (sign == "-")
								{
									TimeSpan ts = new TimeSpan(hours2, min3, 0);
									st = dt1.Add(ts);
									et = dt2.Add(ts);
									bOffsetAvailable = true;
								}

								if (sign == "+")
								{
									TimeSpan ts = new TimeSpan(hours2, min3, 0);
									st = dt1.Subtract(ts);
									et = dt2.Subtract(ts);
									bOffsetAvailable = true;
								}
							}
							else
							{
								// 'UTC+01:00 Berlin' becomes '+01:00 Berlin', and removing 6
								// characters at callout leaves 'Berlin'. If the text is shorter
								// than callout plus 6, Remove throws, and the enclosing catch
								// skips to the final stage.
								tempTimeZone = tempTimeZone.Remove(callout, 6);
								tempTimeZone = tempTimeZone.Trim();

								if (tempTimeZone.Length > 0)
								{
									try
									{
										// From here on, offsets come from GetUtcOffset rather than
										// ConvertTime, and the zone's offset is subtracted: local
										// 10:00 becomes 17:00 in a zone at -07:00 and 08:00 in a
										// zone at +02:00. The start uses the offset at dt1 and the
										// end the offset at dt2, so a daylight-saving change
										// between the two dates is applied to each separately.
										TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(tempTimeZone).GetUtcOffset(dt1);
										string offsetString = offset.ToString();
										int hours = offset.Hours;
										int min = offset.Minutes;
										// For a negative offset, Hours and Minutes are both
										// negative, so -03:30 gives -3 and -30. Negating both and
										// adding gives the same result as subtracting the offset.
										// The sign is read from the text form, which begins with
										// '-' only for a negative TimeSpan.
										if (offsetString.Substring(0, 1) == "-")
										{
											hours = hours * (-1);
											min = min * (-1);
											TimeSpan ts = new TimeSpan(hours, min, 0);
											st = dt1.Add(ts);
											et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempTimeZone).GetUtcOffset(dt2));
										}
										else
										{
											TimeSpan ts = new TimeSpan(hours, min, 0);
											st = dt1.Subtract(ts);
											et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempTimeZone).GetUtcOffset(dt2));
										}
										bOffsetAvailable = true;
									}
									//If exception occurs, alternative method(using TimeZoneList) will be used.
									catch
									{
										// Same fallback order as in the first pass, but it
										// computes with GetUtcOffset so that all results of this
										// stage are shifted toward UTC.
										string tempOSTimeZone = null;
										
										if (flag == 1)
										{
											try
											{
												int callout2 = tz.IndexOf("X-ENTOURAGE-CFTIMEZONE:");
												int callout3 = tz.IndexOf("X-ENTOURAGE-TZID:");
												if (callout2 != -1 && callout3 != -1)
												{
													string sSubstring = tz.Substring(callout2 + 23, callout3 - (callout2 + 25)); //23 is len of X-ENT..CF...:

													sSubstring = sSubstring.Trim();
													if (sSubstring.Length > 0)
													{
														TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(sSubstring).GetUtcOffset(dt1);
														string offsetString = offset.ToString();
														int hours = offset.Hours;
														int min = offset.Minutes;
														if (offsetString.Substring(0, 1) == "-")
														{
															hours = hours * (-1);
															min = min * (-1);
															TimeSpan ts = new TimeSpan(hours, min, 0);
															st = dt1.Add(ts);
															et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(sSubstring).GetUtcOffset(dt2));
														}
														else
														{
															TimeSpan ts = new TimeSpan(hours, min, 0);
															st = dt1.Subtract(ts);
															et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(sSubstring).GetUtcOffset(dt2));
														}
														bOffsetAvailable = true;
													}
												}
											}
											catch //try again
											{//with UTC-xx:xx or wildcard
												try
												{
													tempOSTimeZone = GetTimeZoneID(tempTimeZone);
													if (tempOSTimeZone != null && tempOSTimeZone.Length > 0)
													{
														TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt1);
														string offsetString = offset.ToString();
														int hours = offset.Hours;
														int min = offset.Minutes;
														if (offsetString.Substring(0, 1) == "-")
														{
															hours = hours * (-1);
															min = min * (-1);
															TimeSpan ts = new TimeSpan(hours, min, 0);
															st = dt1.Add(ts);
															et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
														}
														else
														{
															TimeSpan ts = new TimeSpan(hours, min, 0);
															st = dt1.Subtract(ts);
															et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
														}
														bOffsetAvailable = true;
													}
												}
												catch
												{
												}
											}
										}
										else
										{
											try
											{
												tempOSTimeZone = GetTimeZoneID(tempTimeZone);
												if (tempOSTimeZone != null && tempOSTimeZone.Length > 0)
												{
													TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt1);
													string offsetString = offset.ToString();
													int hours = offset.Hours;
													int min = offset.Minutes;
													if (offsetString.Substring(0, 1) == "-")
													{
														hours = hours * (-1);
														min = min * (-1);
														TimeSpan ts = new TimeSpan(hours, min, 0);
														st = dt1.Add(ts);
														et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
													}
													else
													{
														TimeSpan ts = new TimeSpan(hours, min, 0);
														st = dt1.Subtract(ts);
														et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
													}
													bOffsetAvailable = true;
												}
											}
											catch 
											{
											}
										}
									}
								}
							}
						}
						catch
						{
						}
					}

					// Final stage: whatever tempTimeZone now holds is tried directly as a system
					// id. For '(UTC±hh:mm)' text the leftover, such as '-08:00)', is not an id.
					// The lookup then throws into the fallbacks, which keep the earlier stage's
					// result unless they find a zone of their own.
					try// tempTimeZone format: //TZID: America/LA or "/UTC","UTC"
					{
						TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(tempTimeZone).GetUtcOffset(dt1);
						string offsetString = offset.ToString();
						int hours = offset.Hours;
						int min = offset.Minutes;
						if (offsetString.Substring(0, 1) == "-")
						{
							hours = hours * (-1);
							min = min * (-1);
							TimeSpan ts = new TimeSpan(hours, min, 0);
							st = dt1.Add(ts);
							et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempTimeZone).GetUtcOffset(dt2));
						}
						else
						{
							TimeSpan ts = new TimeSpan(hours, min, 0);
							st = dt1.Subtract(ts);
							et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempTimeZone).GetUtcOffset(dt2));
						}
						bOffsetAvailable = true;
					}
					catch
					{
						// Same fallbacks as the earlier stages; a success here replaces anything
						// computed before.
						string tempOSTimeZone = null;
						
						if (flag == 1)
						{
							try
							{
								int callout2 = tz.IndexOf("X-ENTOURAGE-CFTIMEZONE:");
								int callout3 = tz.IndexOf("X-ENTOURAGE-TZID:");
								if (callout2 != -1 && callout3 != -1)
								{
									string sSubstring = tz.Substring(callout2 + 23, callout3 - (callout2 + 25)); //23 is len of X-ENT..CF...:

									sSubstring = sSubstring.Trim();
									if (sSubstring.Length > 0)
									{
										TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(sSubstring).GetUtcOffset(dt1);
										string offsetString = offset.ToString();
										int hours = offset.Hours;
										int min = offset.Minutes;
										if (offsetString.Substring(0, 1) == "-")
										{
											hours = hours * (-1);
											min = min * (-1);
											TimeSpan ts = new TimeSpan(hours, min, 0);
											st = dt1.Add(ts);
											et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(sSubstring).GetUtcOffset(dt2));
										}
										else
										{
											TimeSpan ts = new TimeSpan(hours, min, 0);
											st = dt1.Subtract(ts);
											et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(sSubstring).GetUtcOffset(dt2));
										}
										bOffsetAvailable = true;
									}
								}
							}
							catch //try again
							{//with UTC-xx:xx or wildcard
								try
								{
									tempOSTimeZone = GetTimeZoneID(tempTimeZone);
									if (tempOSTimeZone != null && tempOSTimeZone.Length > 0)
									{
										TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt1);
										string offsetString = offset.ToString();
										int hours = offset.Hours;
										int min = offset.Minutes;
										if (offsetString.Substring(0, 1) == "-")
										{
											hours = hours * (-1);
											min = min * (-1);
											TimeSpan ts = new TimeSpan(hours, min, 0);
											st = dt1.Add(ts);
											et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
										}
										else
										{
											TimeSpan ts = new TimeSpan(hours, min, 0);
											st = dt1.Subtract(ts);
											et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
										}
										bOffsetAvailable = true;
									}
								}
								catch
								{
								}
							}
						}
						else //for timeZone raw
						{
							try
							{
								tempOSTimeZone = GetTimeZoneID(tempTimeZone);
								if (tempOSTimeZone != null && tempOSTimeZone.Length > 0)
								{
									TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt1);
									string offsetString = offset.ToString();
									int hours = offset.Hours;
									int min = offset.Minutes;
									if (offsetString.Substring(0, 1) == "-")
									{
										hours = hours * (-1);
										min = min * (-1);
										TimeSpan ts = new TimeSpan(hours, min, 0);
										st = dt1.Add(ts);
										et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
									}
									else
									{
										TimeSpan ts = new TimeSpan(hours, min, 0);
										st = dt1.Subtract(ts);
										et = dt2.Subtract(TimeZoneInfo.FindSystemTimeZoneById(tempOSTimeZone).GetUtcOffset(dt2));
									}
									bOffsetAvailable = true;
								}
							}
							catch
							{
							}
						}
					}

					// Writes both times as yyyy-MM-ddTHH:mm:ss, padding month, day, hour, minute
					// and second to two digits. The year is written as is, and no zone suffix is
					// appended.
					if (bOffsetAvailable)
					{
						temp1 = st.Year.ToString(); month1 = st.Month;
						temp2 = month1.ToString(); if (temp2.Length == 1) temp2 = temp2.Insert(0, "0"); day1 = st.Day;
						temp3 = day1.ToString(); if (temp3.Length == 1) temp3 = temp3.Insert(0, "0"); hour1 = st.Hour;
						temp4 = hour1.ToString(); if (temp4.Length == 1) temp4 = temp4.Insert(0, "0"); min1 = st.Minute;
						temp5 = min1.ToString(); if (temp5.Length == 1) temp5 = temp5.Insert(0, "0"); sec1 = st.Second;
						temp6 = sec1.ToString(); if (temp6.Length == 1) temp6 = temp6.Insert(0, "0");
						sTime = temp1 + "-" + temp2 + "-" + temp3 + "T" + temp4 + ":" + temp5 + ":" + temp6;

						temp11 = et.Year.ToString(); month2 = et.Month;
						temp12 = month2.ToString(); if (temp12.Length == 1) temp12 = temp12.Insert(0, "0"); day2 = et.Day;
						temp13 = day2.ToString(); if (temp13.Length == 1) temp13 = temp13.Insert(0, "0"); hour2 = et.Hour;
						temp14 = hour2.ToString(); if (temp14.Length == 1) temp14 = temp14.Insert(0, "0"); min2 = et.Minute;
						temp15 = min2.ToString(); if (temp15.Length == 1) temp15 = temp15.Insert(0, "0"); sec2 = et.Second;
						temp16 = sec2.ToString(); if (temp16.Length == 1) temp16 = temp16.Insert(0, "0");
						eTime = temp11 + "-" + temp12 + "-" + temp13 + "T" + temp14 + ":" + temp15 + ":" + temp16;
						return true;
					}
				}
			}
			catch
			{
			}
			// Reached for an empty zone, when no stage succeeded, or after an exception caught by
			// the outer handler. sTime and eTime keep their input values in all three cases.
			return false;
		}

		/// <summary>
		/// Maps free-form zone text to an entry of cityToTimeZone. Commas become spaces, the whole
		/// string is tried as a key first, and then each space-separated word is tried in order;
		/// the first word whose entry is not null wins. A key containing a space can match only
		/// through the whole-string lookup. It returns null when nothing matches or the lookup
		/// throws. A null argument throws from Replace before the try, and every call in
		/// GetTimeZoneOffset sits inside a catch.
		/// </summary>
		private static string GetTimeZoneID(string sTimeZoneText)
		{
			string timeZoneText = sTimeZoneText.Replace(",", " ");
			

			string timeOSZone = null;

			//Compare acquired timezone string from TimeZoneList and matches a substring
			try
			{
				if (cityToTimeZone.ContainsKey(timeZoneText))
				{
					timeOSZone = cityToTimeZone[timeZoneText];
				}
				else
				{

				foreach (string p in timeZoneText.Split(" "))
				{

					if (cityToTimeZone.ContainsKey(p))
					{
						timeOSZone = cityToTimeZone[p];

						if (timeOSZone != null)
						{
							break;
						}
					}

				}
				}
			}
			catch
			{
			}
			return timeOSZone;
		}
		#endregion
	}


	#region ActionsAndButtonFunctions

	public partial class ViewController
	{
		partial void AboutUsButtonClick(NSObject sender)
		{

		}
		/// <summary>
		/// Moves the wizard back exactly one page. The checks run in page order, Tab2 then Tab3
		/// then Tab4, and each move goes to a lower-numbered page, so a check that already ran
		/// cannot fire again in the same click. Checking Tab4 first would let one click cascade
		/// down to the first page. An exception in the first or second block is logged, alerted and
		/// returns, so the later checks are skipped.
		/// </summary>
		partial void BackButtonClick(NSObject sender)
		{
			//reset screen
			try
			{
				// Leaving the second page resets its stop state, setting Tab2StopFlag to 0 and
				// re-enabling Tab2StopButton. It also empties nodeTree.NodeList, and ReloadData
				// makes the outline drop the cleared entries.
				if (TabView.Selected == Tab2) //on second page
				{
					NSTabViewItem fistPage = TabView.Item(0);
					TabView.Select(fistPage);
					BackButton.Enabled = false;
					BackButton.Hidden = true;
					StopButton.Hidden = true;
					NextButton.Enabled = true;
					NextButton.Hidden = false;
					NextButton.Title = "Next";
					Tab2StopButton.Enabled = true;
					Tab2StopFlag = 0;
					nodeTree.NodeList.Clear();
					Tab2OutlineView.ReloadData();
				}
			}
			catch (Exception exception)
			{
				// Formatting the exception itself puts its ToString text, with type, message and
				// stack trace, into both the log line and the alert.
				string message = string.Format("{0} exception caught", exception);
				Log.WriteErrorLog(" " + message + " in VC.BackButtonClick01 func");
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = message, Icon = NSImage.ImageNamed(NSImageName.Computer) };
				alert.RunModal();
				return;
			}

			try
			{
				// From the third page back to the second, Back stays enabled and visible, and Next
				// is reset to the title 'Next'.
				if (TabView.Selected == Tab3) //on third page
				{
					NSTabViewItem secondPage = TabView.Item(1);
					TabView.Select(secondPage);
					BackButton.Enabled = true;
					BackButton.Hidden = false;
					StopButton.Hidden = true;
					NextButton.Enabled = true;
					NextButton.Hidden = false;
					NextButton.Title = "Next";
				}

			}
			catch (Exception exception)
			{
				string message = string.Format("{0} exception caught", exception);

				Log.WriteErrorLog(" " + message + " in VC.BackButtonClick02 func");

				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = message, Icon = NSImage.ImageNamed(NSImageName.Computer) };
				alert.RunModal();
				return;
			}

			try
			{
				if (TabView.Selected == Tab4) //on fourth page
				{
					// From the fourth page back to the third, Next is titled 'Export' instead of
					// 'Next', and the Stop button's title is restored to 'Stop' while it is
					// hidden.
					NSTabViewItem thirdPage = TabView.Item(2);
					TabView.Select(thirdPage);
					NextButton.Title = "Export";
					BackButton.Enabled = true;
					BackButton.Hidden = false;
					StopButton.Hidden = true;
					StopButton.Title = "Stop";
					NextButton.Enabled = true;
					NextButton.Hidden = false;
				}
			}
			catch (Exception exception)
			{

				string message = string.Format("{0} exception caught", exception);
				Log.WriteErrorLog(" " + message + " in VC.BackButtonClick03 func");
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = message, Icon = NSImage.ImageNamed(NSImageName.Computer) };
				alert.RunModal();
			}

		}

		/// <summary>
		/// Lets the user pick a single folder, not a file, as the destination. DestPathField and
		/// strDestFilePathTab3 are set together in both paths below, so the field and the stored
		/// path agree. Cancelling leaves both unchanged.
		/// </summary>
		partial void BrowseButtonClick(NSObject sender)
		{
			try
			{
				NSOpenPanel openDestination = NSOpenPanel.OpenPanel;
				openDestination.CanChooseFiles = false;
				openDestination.AllowsMultipleSelection = false;
				openDestination.CanChooseDirectories = true;


				var result = openDestination.RunModal();
				// RunModal returns 1 for the OK button; any other response keeps the previous
				// destination.
				if (result == 1)
				{
					string destFilePath = openDestination.Url.Path;
					DestPathField.StringValue = destFilePath;
					strDestFilePathTab3 = destFilePath;
				}
			}
			catch (Exception exception)
			{
				string message = string.Format("{0} exception caught", exception);
				Log.WriteErrorLog(" " + message + " in BrowseButtonClick func");
				NSAlert alert = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = "Error003: Error occured during destination folder selection. " + message + " Desktop has been set as a destination folder.", Icon = NSImage.ImageNamed(NSImageName.Computer) };
				alert.RunModal();
				// After the alert is dismissed, both destination holders fall back to the user's
				// Desktop folder.
				DestPathField.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}
		}

		/// <summary>
		/// Passes Constants.BUYURL to Process.Start. If that throws, the exception is only logged,
		/// and the user sees no alert.
		/// </summary>
		partial void BuyButtonClick(NSObject sender)
		{
			try
			{
				Process.Start(Constants.BUYURL);
			}
			catch (Exception exception)
			{
				string message = string.Format("{0} exception caught", exception);
				Log.WriteErrorLog(" " + message + " in VC.BuyBottonClick func");
			}
		}

		

	}
	#endregion

	#region OutletsAndActions

	public partial class ViewController
	{
		/// <summary>
		/// Each Outlet property is connected by name to a control in the interface file, and one
		/// whose connection does not match stays null at runtime.
		/// </summary>
		[Outlet]
		NSTextField AboutMenu { get; set; }

		[Outlet]
		NSButton ActLic { get; set; }

		[Outlet]
		NSButton BackButton { get; set; }

		[Outlet]
		NSTextField BuyMenu { get; set; }

		[Outlet]
		NSTextField BuyMenuClick { get; set; }

		[Outlet]
		NSButton CheckPST1 { get; set; }

		[Outlet]
		NSButton CheckPst2 { get; set; }

		[Outlet]
		NSPopUpButton CheckPST3 { get; set; }

		[Outlet]
		NSComboBox ComboExportType { get; set; }

		[Outlet]
		NSComboBox ComboNameCon { get; set; }

		[Outlet]
		NSButton DateRange { get; set; }

		[Outlet]
		NSTextField DestPathField { get; set; }

		[Outlet]
		NSPopUpButton EDate { get; set; }

		[Outlet]
		NSTextField EDateLabel { get; set; }

		[Outlet]
		NSPopUpButton EMonth { get; set; }

		[Outlet]
		NSPopUpButton EYear { get; set; }

		[Outlet]
		NSProgressIndicator FirstProgressBar { get; set; }

		[Outlet]
		NSTextField HelpMenu { get; set; }

		[Outlet]
		NSButton NextButton { get; set; }

		[Outlet]
		NSPopUpButtonCell PopupCellExportType { get; set; }

		[Outlet]
		NSPopUpButton PopupExportType { get; set; }

		[Outlet]
		NSPopUpButton PopupNameCon { get; set; }

		[Outlet]
		NSTextField ProdNameLabelText1 { get; set; }

		[Outlet]
		NSTextField ProdNameLabelText2 { get; set; }

		[Outlet]
		NSPopUpButton SDate { get; set; }

		[Outlet]
		NSTextField SDLabel { get; set; }

		[Outlet]
		NSPopUpButton SMonth { get; set; }

		[Outlet]
		NSButton StopButton { get; set; }

		[Outlet]
		NSTextField SupportMenu { get; set; }

		[Outlet]
		NSPopUpButton SYear { get; set; }

		/// <summary>
		/// Tab1 to Tab4 are compared with TabView.Selected in BackButtonClick, which then selects
		/// pages by index with TabView.Item(0) to Item(2). The page order inside TabView must
		/// therefore match these four outlets.
		/// </summary>
		[Outlet]
		NSTabViewItem Tab1 { get; set; }

		[Outlet]
		NSButton Tab1AddFiles { get; set; }

		[Outlet]
		NSButton Tab1AddFolder { get; set; }

		[Outlet]
		NSProgressIndicator Tab1BusyCursor { get; set; }

		[Outlet]
		NSButton Tab1Remove { get; set; }

		[Outlet]
		NSButton Tab1RemoveAll { get; set; }

		[Outlet]
		NSTableView Tab1Table { get; set; }

		[Outlet]
		NSTableColumn Tab1TableColumn1 { get; set; }

		[Outlet]
		NSTabViewItem Tab2 { get; set; }

		[Outlet]
		NSOutlineView Tab2OutlineView { get; set; }

		[Outlet]
		NSButton Tab2StopButton { get; set; }

		[Outlet]
		NSOutlineView Tab2Table { get; set; }

		[Outlet]
		NSTableColumn Tab2TableColumn1 { get; set; }

		[Outlet]
		NSProgressIndicator Tab2WaitCursor { get; set; }

		[Outlet]
		NSTextField Tab2WaitMessage { get; set; }

		[Outlet]
		NSTextField Tab2WaitMessage2 { get; set; }

		[Outlet]
		NSTabViewItem Tab3 { get; set; }

		[Outlet]
		NSBox Tab3Box2 { get; set; }

		[Outlet]
		NSButton Tab3Box2DestBrowseButton { get; set; }

		[Outlet]
		NSTextField Tab3Box2DestEdit { get; set; }

		[Outlet]
		NSTextField Tab3Box2DestText { get; set; }

		[Outlet]
		NSButton Tab3Box2THelp { get; set; }

		[Outlet]
		NSBox Tab3Box3 { get; set; }

		[Outlet]
		NSPopUpButton Tab3Box3C2 { get; set; }

		[Outlet]
		NSTextField Tab3Box3Text { get; set; }

		[Outlet]
		NSBox Tab3Box4 { get; set; }

		[Outlet]
		NSButton Tab3Box4ACheck { get; set; }

		[Outlet]
		NSTextField Tab3Box4EditEmail { get; set; }

		[Outlet]
		NSTextField Tab3Box4EditHost { get; set; }

		[Outlet]
		NSSecureTextField Tab3Box4EditPassword { get; set; }

		[Outlet]
		NSTextField Tab3Box4EditPort { get; set; }

		[Outlet]
		NSButton Tab3Box4PCheck { get; set; }

		[Outlet]
		NSTextField Tab3Box4TeaxPass { get; set; }

		[Outlet]
		NSTextField Tab3Box4Text { get; set; }

		[Outlet]
		NSTextField Tab3Box4TextEmail { get; set; }

		[Outlet]
		NSTextField Tab3Box4TextHost { get; set; }

		[Outlet]
		NSTextField Tab3Box4TextPort { get; set; }

		[Outlet]
		NSButton Tab3DefaultFolder { get; set; }

		[Outlet]
		NSButton Tab3SingleICS { get; set; }

		[Outlet]
		NSButton Tab3SingleVCF { get; set; }

		[Outlet]
		NSTabViewItem Tab4 { get; set; }

		[Outlet]
		NSTextField Tab4FileCount { get; set; }

		[Outlet]
		NSTextField Tab4FileCountStatusText { get; set; }

		[Outlet]
		NSTextField Tab4FolderCountStatusText { get; set; }

		[Outlet]
		NSTextField Tab4ItemCountStatusText { get; set; }

		[Outlet]
		NSProgressIndicator Tab4ProgressBar { get; set; }

		[Outlet]
		NSTextField Tab4StatusText { get; set; }

		[Outlet]
		NSTextField Tab4StatusText2 { get; set; }

		[Outlet]
		NSTextField Tab4StatusText3 { get; set; }

		[Outlet]
		NSTableView Tab4Table { get; set; }

		[Outlet]
		NSTableColumn Tab4TableColumn1 { get; set; }

		[Outlet]
		NSTableColumn Tab4TableColumn2 { get; set; }

		[Outlet]
		NSTableColumn Tab4TableColumn3 { get; set; }

		[Outlet]
		NSTableColumn Tab4TableColumn4 { get; set; }

		[Outlet]
		NSTabView TabView { get; set; }

		/// <summary>
		/// Each Action selector, trailing colon included, must match the action name in the
		/// interface file. The bodies of these partial methods are the handlers defined above.
		/// </summary>
		[Action("AboutUsButtonClick:")]
		partial void AboutUsButtonClick(NSObject sender);

		[Action("BackButtonClick:")]
		partial void BackButtonClick(NSObject sender);

		[Action("BrowseButtonClick:")]
		partial void BrowseButtonClick(NSObject sender);

		[Action("BuyButtonClick:")]
		partial void BuyButtonClick(NSObject sender);
	}
	#endregion

}
