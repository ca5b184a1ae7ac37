/*
 * Builds a one-sheet .xlsx workbook in memory from a sequence of objects, reading each column's
 * value by reflection from the property named at the same position in columnBindings. Every
 * overload funnels into the generic memory-stream method, and the file overloads copy its result
 * to disk. That method creates the workbook and a worksheet with a frozen top row and fixed column
 * widths, then a stylesheet whose format 1 styles an optional header row, then one row per source
 * item. Cell letters come from a 26-letter table, so only the first 26 headers or bindings produce
 * cells.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SymeVik.Model;
using DocumentFormat.OpenXml;
using Alignment = DocumentFormat.OpenXml.Spreadsheet.Alignment;

namespace SymeVik.Helper
{
	public class DatasToExcelHelper
	{
		#region Fields
		/// <summary>
		/// Lowercase letter table indexed by column position: index 0 gives "a", upper-cased to "A"
		/// in a reference such as "A2". An index past 25 throws, which the per-cell catch turns
		/// into a skipped cell.
		/// </summary>
		private const string alphabet = "abcdefghijklmnopqrstuvwxyz";
		#endregion

		#region Public Methods
		public static void ExportDatasToExcelAsFile(IEnumerable<object> source, List<string> columnBindings,
				List<string> headers, List<uint> columnWidths, string fileName)
		{
			// Passing an empty list means no column is blanked on total rows.
			ExportDatasToExcelAsFile<object>(source, columnBindings, headers, new List<string>(), columnWidths, fileName);
		}

		public static void ExportDatasToExcelAsFile<T>(IEnumerable<T> source, List<string> columnBindings,
				List<string> headers, List<uint> columnWidths, string fileName)
		{
			ExportDatasToExcelAsFile(source, columnBindings, headers, new List<string>(), columnWidths, fileName);
		}

		public static void ExportDatasToExcelAsFile(IEnumerable<object> source, List<string> columnBindings,
				List<string> headers, List<string> totalClearColumns, List<uint> columnWidths, string fileName)
		{
			ExportDatasToExcelAsFile<object>(source, columnBindings, headers, totalClearColumns, columnWidths, fileName);
		}

		public static void ExportDatasToExcelAsFile<T>(IEnumerable<T> source, List<string> columnBindings,
				List<string> headers, List<string> totalClearColumns, List<uint> columnWidths, string fileName)
		{
			// The whole workbook is built in memory before File.Create runs, and File.Create
			// overwrites any existing file.
			MemoryStream stream = ExportDatasToExcelAsMemoryStream(source, columnBindings, headers, totalClearColumns, columnWidths);

			using (FileStream fileStream = File.Create(fileName))
			{
				// Copies from position 0, because the builder rewinds the stream before returning
				// it.
				stream.CopyTo(fileStream);
				stream.Close();
			}
		}

		public static MemoryStream ExportDatasToExcelAsMemoryStream(IEnumerable<object> source, List<string> columnBindings,
				List<string> headers, List<uint> columnWidths)
		{
			return ExportDatasToExcelAsMemoryStream<object>(source, columnBindings, headers, new List<string>(), columnWidths);
		}

		public static MemoryStream ExportDatasToExcelAsMemoryStream<T>(IEnumerable<T> source, List<string> columnBindings,
				List<string> headers, List<uint> columnWidths)
		{
			return ExportDatasToExcelAsMemoryStream(source, columnBindings, headers, new List<string>(), columnWidths);
		}

		public static MemoryStream ExportDatasToExcelAsMemoryStream(IEnumerable<object> source, List<string> columnBindings,
				List<string> headers, List<string> totalClearColumns, List<uint> columnWidths)
		{
			return ExportDatasToExcelAsMemoryStream<object>(source, columnBindings, headers, totalClearColumns, columnWidths);
		}

		public static MemoryStream ExportDatasToExcelAsMemoryStream<T>(IEnumerable<T> source, List<string> columnBindings,
				List<string> headers, List<string> totalClearColumns, List<uint> columnWidths)
		{
			try
			{
				// Not disposed here because it is returned; the caller owns and must close it.
				MemoryStream stream = new MemoryStream();

				// Disposing the document at the end of this using block writes the package into
				// the stream, so the stream is only rewound after the block.
				using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook, autoSave: true))
				{
					// A freshly created document has no workbook part, so AddWorkbookPart runs
					// here.
					WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart ?? spreadsheetDocument.AddWorkbookPart();
					workbookPart.Workbook = workbookPart.Workbook ?? new Workbook();

					WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
					worksheetPart.Worksheet = worksheetPart.Worksheet ?? new Worksheet();
					// Freezes the first row (VerticalSplit 1, scrolling starts at A2) so the
					// header stays visible, with the bottom-left pane active.
					worksheetPart.Worksheet.Append(
							new SheetViews(new
                                SheetView(
                                    new Pane() { ActivePane = PaneValues.BottomLeft, State = PaneStateValues.Frozen, TopLeftCell = "A2", VerticalSplit = 1 },
                                    new Selection() { Pane = PaneValues.BottomLeft }
                                ){ TabSelected = true, WorkbookViewId = 0 }
                            )
                     );
					worksheetPart.Worksheet.Save();

					Columns columns = new Columns();
					// One 1-based Column entry per binding. columnWidths needs at least as many
					// entries as columnBindings, or the index error leaves the method as an
					// exception.
					for (int i = 1; i <= columnBindings.Count; i++)
					{
						columns.AppendChild(
										new Column()
										{
											Min = Convert.ToUInt32(i),
											Max = Convert.ToUInt32(i),
											Width = columnWidths[i - 1],
											CustomWidth = true
										});
					}
					worksheetPart.Worksheet.AppendChild(columns);
					worksheetPart.Worksheet.Save();

					Sheets sheets;
					SheetData sheetData = new SheetData();

					workbookPart.Workbook.Append(new Sheets());

					// The Sheets element was just appended empty, so the removal below finds
					// nothing on a new document.
					sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
					if (sheets.Elements<Sheet>().Count() > 0)
					{
						sheets.RemoveAllChildren();
					}
					// This relationship id is what ties the Sheet entry to the worksheet part
					// created above.
					string relId = workbookPart.GetIdOfPart(worksheetPart);

					uint sheetId = 1;
					string sheetName = "Sheet " + sheetId;

					Sheet sheet = new Sheet() { Id = relId, SheetId = sheetId, Name = sheetName };
					sheets.Append(sheet);

					///////////////start style /////////////////////
					WorkbookStylesPart wbsp = spreadsheetDocument.WorkbookPart.AddNewPart<WorkbookStylesPart>();
					Stylesheet stylesheet = new Stylesheet();

					// Blank font list
					var fonts = new Fonts();

					// Create two font elements
					fonts.AppendChild(new Font
					{
						Bold = new Bold { Val = false }
					});

					fonts.AppendChild(new Font
					{
						Bold = new Bold { Val = true }
					});

					// Blank fill list (microsoft defaults to gray125 below)

					var fills = new Fills();
					// Fills 0 (none) and 1 (gray125) fill the first two slots, so the light header
					// fill is index 2.
					fills.AppendChild(new Fill
					{
						PatternFill = new PatternFill
						{
							PatternType = PatternValues.None
						}
					});
					fills.AppendChild(new Fill
					{
						PatternFill = new PatternFill
						{
							PatternType = PatternValues.Gray125
						}
					});
					fills.AppendChild(new Fill
					{
						PatternFill = new PatternFill
						{
							PatternType = PatternValues.Solid,
							ForegroundColor = new ForegroundColor { Rgb = "FFF8F9FA" },
							BackgroundColor = new BackgroundColor { Rgb = "FFF8F9FA" }
						}

					});

					// Blank border list
					var borders = new Borders();
					borders.AppendChild(new Border
						{
							LeftBorder = new LeftBorder { Style = BorderStyleValues.None },
							TopBorder = new TopBorder { Style = BorderStyleValues.None },
							RightBorder = new RightBorder { Style = BorderStyleValues.None },
							BottomBorder = new BottomBorder { Style = BorderStyleValues.None }
						});

					// Create one border element
					borders.AppendChild(new Border
						{
							LeftBorder = new LeftBorder
							{
								Color = new Color { Rgb = "FFC1C1C1" },
								Style = BorderStyleValues.Medium
							},
							TopBorder = new TopBorder
							{
								Color = new Color { Rgb = "FFC1C1C1" },
								Style = BorderStyleValues.Medium
							},
							RightBorder = new RightBorder
							{
								Color = new Color { Rgb = "FFC1C1C1" },
								Style = BorderStyleValues.Medium
							},
							BottomBorder = new BottomBorder
							{
								Color = new Color { Rgb = "FFC1C1C1" },
								Style = BorderStyleValues.Medium
							}
						});

					// Blank cell format list
					var cellFormats = new CellFormats();
					// Two cell formats: default (left alignment), header (center alignment, solid fill, border)
					cellFormats.AppendChild(new CellFormat
					{
						FormatId = 0,
						FillId = 0,
						BorderId = 0,
						Alignment = new Alignment
						{
							Horizontal = HorizontalAlignmentValues.Left,
							Vertical = VerticalAlignmentValues.Center
						}
					});
					// Style index 1, used by header cells: bold font 1, light solid fill 2
					// and grey medium border 1, centered.
					cellFormats.AppendChild(new CellFormat
					{
						FontId = 1,
						FillId = 2,
						BorderId = 1,
						Alignment = new Alignment { Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center }
					});

					// All parts can be appended at once to the root element stylesheet.
					stylesheet.Append(fonts);
					// Fonts, fills, borders and cell formats are appended in the order the
					// spreadsheet schema requires for stylesheet children.
					stylesheet.Append(fills);
					stylesheet.Append(borders);
					stylesheet.Append(cellFormats);

					wbsp.Stylesheet = stylesheet;
					wbsp.Stylesheet.Save();

					///////////////end style /////////////////////

					uint currentRowNum = 1;
					#region Headers
					// Without headers no row 1 is written and data starts at row 1, yet row 1 is
					// still the frozen one.
					if (headers != null && headers.Count > 0)
					{
						// Position of the header, mapped to a column letter.
						int cnt = 0;
						Row row = new Row
						{
							RowIndex = new UInt32Value(currentRowNum),
						};
						foreach (var header in headers)
						{
							try
							{
								// cnt advances in finally even after a failure, so each header
								// keeps the letter of its position.
								var colChar = char.ToString(alphabet[cnt]);
								Cell cell = new Cell
								{
									CellValue = new CellValue(header),
									DataType = CellValues.String,
									CellReference = colChar.ToUpper() + row.RowIndex,
									StyleIndex = 1
								};

								row.Append(cell);
							}
							catch { continue; }
							finally { cnt++; }
						}

						// A row is added only when it holds a cell, but currentRowNum still
						// advances, so a row with no cells leaves a gap.
						if (row.Descendants<Cell>().Count() > 0)
							sheetData.Append(row);

						currentRowNum++;
					}
					#endregion

					#region SourceData
					foreach (var data in source)
					{
						Row row = new Row
						{
							RowIndex = new UInt32Value(currentRowNum),
						};

						int cnt = 0;
						foreach (var columnBinding in columnBindings)
						{
							try
							{
								var colChar = char.ToString(alphabet[cnt]);
								// Name lookup is case-sensitive. If no property matches, prop is
								// null and GetValue throws; the catch then leaves that cell empty
								// while cnt still advances.
								PropertyInfo prop = data.GetType().GetProperty(columnBinding);
								object value = prop.GetValue(data) ?? null;

								// A null value produces no cell at all.
								if (value != null)
								{
									// Items exposing a Tag property of type RowTag whose value is
									// Total get no cell in any column listed in totalClearColumns.
									var tagProp = data.GetType().GetProperty("Tag");
									if (tagProp != null && tagProp.PropertyType == typeof(RowTag)
										&& (RowTag)tagProp.GetValue(data) == RowTag.Total
										&& totalClearColumns.Contains(columnBinding))
									{
										continue;
									}

									var type = prop.PropertyType;
									// Only these exact types are written as numbers. A nullable
									// such as int? has a different PropertyType and falls through
									// to the string branch.
									if (type == typeof(int) || type == typeof(short) || type == typeof(long)
											|| type == typeof(double) || type == typeof(float) || type == typeof(decimal))
									{
										// Invariant culture keeps the decimal point, so 1234.5 is
										// stored as "1234.5" whatever the thread culture is.
										Cell cell = new Cell
										{
											CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture)),
											DataType = CellValues.Number,
											CellReference = colChar.ToUpper() + row.RowIndex
										};

										row.Append(cell);
									}
									else if (type == typeof(DateTime))
									{
										// DateTime's default value (MinValue) becomes an empty
										// text cell. Other dates are stored as text using the
										// current culture's ToString, not as date serials.
										DateTime valueDt = Convert.ToDateTime(value);
										if (valueDt == default(DateTime))
										{
											Cell cell = new Cell
											{
												CellValue = new CellValue(string.Empty),
												DataType = CellValues.String,
												CellReference = colChar.ToUpper() + row.RowIndex
											};

											row.Append(cell);
										}
										else
										{
											Cell cell = new Cell
											{
												CellValue = new CellValue(valueDt.ToString()),
												DataType = CellValues.String,
												CellReference = colChar.ToUpper() + row.RowIndex
											};

											row.Append(cell);
										}
									}
									else if (type == typeof(bool))
									{
										// Boolean cells store "0" or "1" as their value.
										Cell cell = new Cell
										{
											CellValue = new CellValue((bool)value == false ? "0" : "1"),
											DataType = CellValues.Boolean,
											CellReference = colChar.ToUpper() + row.RowIndex
										};

										row.Append(cell);
									}
									else
									{
										// Any other type is written as text through ToString, so
										// an enum appears as its member name.
										Cell cell = new Cell
										{
											CellValue = new CellValue(value.ToString()),
											DataType = CellValues.String,
											CellReference = colChar.ToUpper() + row.RowIndex
										};

										row.Append(cell);
									}
								}
							}
							catch { continue; }
							finally { cnt++; }
						}

						if (row.Descendants<Cell>().Count() > 0)
							sheetData.Append(row);

						currentRowNum++;
					}
					#endregion

					// SheetData is appended after SheetViews and Columns, the order the worksheet
					// schema expects.
					worksheetPart.Worksheet.AppendChild(sheetData);
					worksheetPart.Worksheet.Save();

					spreadsheetDocument.Save();
				}

				stream.Flush();
				// Rewinds to the start so callers can read or copy the whole package.
				stream.Seek(0, SeekOrigin.Begin);

				return stream;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		#endregion
	}
}
