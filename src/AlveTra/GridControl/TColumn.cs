/*
 * Wraps a project column definition as a grid header column. It keeps that column's cells, passes
 * width, alignment, field type and wrapping through to the underlying Column, and works out the
 * header title. Construction picks the task or resource type from the column's parent, loads the
 * custom field, font and colour, adjusts the shared width multiplier and resolves the title. Draw
 * paints the header cell and its title, then shows or removes the right-hand button through
 * RightButton_Activate. Setting Selected marks every cell and adds them to the grid selection.
 */
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Common;
using AlveTra.PseudoDrawing;
using Color = AlveTra.PseudoDrawing.Color;
using Font = AlveTra.PseudoDrawing.Font;
using StringAlignment = AlveTra.PseudoDrawing.StringAlignment;
using StringFormat = AlveTra.PseudoDrawing.StringFormat;

namespace AlveTra.GridControl
{
	public class TColumn : IDisposable
	{
		public GridControl ParentGrid;

		/// <summary>
		/// Shared fallback title table. The static constructor sets it only when the app and
		/// language globals exist, and the title lookups that use it need it to be set.
		/// </summary>
		public static ColumnTitles mColumnTitles;

		public TColumnButtonBase RightButton;

		private Column mColumn;

		public CustomField Custom;

		private Font mFont;

		private Color mColor;

		private StringFormat mFormat;

		#region Constructors
		static TColumn()
		{
			mColumnTitles = null;
			if (Global.app != null && Global.lang != null)
			{
				mColumnTitles = Global.Column_Titles;
			}
		}
		#endregion

		#region variables
		public GraphicalIndicators Indicators
		{
			get
			{
				if (Custom != null)
				{
					return Custom.Indicators;
				}

				return null;
			}
		}

		/// <summary>
		/// Shared by all columns to convert between stored column width units and pixels. Each
		/// constructor or Refresh with a font of size 9 or more overwrites it, so the last such
		/// call decides it for every column.
		/// </summary>
		public static double WidthMultiplier = 6.3;

		public bool Fixed;

		private int _TextWidth;

		public List<TCell> Cells = new List<TCell>();

		public string Title = "";//Column title mainly used for header

		public int Height;
		
		public ClassType ColumnType;

		/// <summary>
		/// Backing flag for Selected. Writing it directly skips the cell and selection updates.
		/// </summary>
		public bool _Selected;

		/// <summary>
		/// Stays at -1 until the grid assigns a position.
		/// </summary>
		public int ColumnIndex { get; set; } = -1;

		public int BestFit;

		public ImageList imageList;
		private bool HasImage;
		#endregion

		#region properties
		public ArrayList GetList()
		{
			ArrayList list = new ArrayList();
			foreach (var thisItem in Cells)
			{
				list.Add(thisItem.Text);
			}
			return list;
		}

		public int AlignTitle
		{
			get { return mColumn.AlignTitle; }
			set { mColumn.AlignTitle = value; }
		}

		public int AlignData
		{
			get { return mColumn.AlignData; }
			set { mColumn.AlignData = value; }
		}

		public int FieldType
		{
			get { return mColumn.FieldType; }
			set { mColumn.FieldType = value; }
		}

		public int Width
		{
			// Stored width times the multiplier, rounded up, while the setter divides and
			// truncates. With 6.3, setting 100 pixels stores 15 units, which reads back as 95.
			get { return (int) Math.Ceiling(mColumn.Width * WidthMultiplier); }
			set
			{
				mColumn.Width = (int)(value / WidthMultiplier);
			}
		}

		public int TextWidth
		{
			get
			{
				// Takes the widest text of a visible cell, or the measured title plus 5 if wider.
				// The result is capped at 128 times the multiplier, which is 806 at 6.3. The
				// result is also left in _TextWidth.
				_TextWidth = 0;
				bool first = true;
				foreach (var cell in Cells)
				{
					// Leading cells whose row index is at or past the grid's row count are skipped
					// only until the first in-range cell. Cells after that are checked normally.
					if (first && cell.PRow.RowIndex >= ParentGrid.TRows.Count)
					{
						continue;
					}
					first = false;
					if (cell.PRow.Visible)
					{
						if (_TextWidth < cell.TextWidth)
						{
							_TextWidth = cell.TextWidth;
						}
					}
				}
				int textWidth = (int)TCell.GraphicsForMeasurement.MeasureString(Title, mFont).Width + 5;
				if (_TextWidth < textWidth)
				{
					_TextWidth = textWidth;
				}
				if(_TextWidth > 128 * WidthMultiplier)
				{
					_TextWidth = (int)(128d * WidthMultiplier);
				}
				return _TextWidth;
			}
		}

		public bool HeaderWrapping
		{
			get
			{
				return mColumn.HeaderWrapping;
			}
		}

		public bool ContentWrapping
		{
			get
			{
				return mColumn.ContentWrapping;
			}
			set
			{
				mColumn.ContentWrapping = value;
			}
		}

		public bool TextWrapping
		{
			get
			{
				return mColumn.HeaderWrapping;
			}
		}

		public bool Selected
		{
			get
			{
				return this._Selected;
			}
			set
			{
				this._Selected = value;
				// The flag is stored before this check, so it changes even when the setter then
				// throws.
				if (this.ParentGrid == null)
				{
					throw new Exception("ParentGrid must not be null");
				}
				foreach (TCell thisCell in this.Cells)
				{
					thisCell.Selected = value;
					if (ParentGrid != null && value)
					{
						// Cells with row index -1 are left out of the selection. Borders are
						// deferred per cell and drawn once by ForceUpdateBorders below.
						if (thisCell.PRow.RowIndex != -1)
						{
							this.ParentGrid.SelectedCells.Add(thisCell, updateBorders: false);
						}
					}
				}
				// If this column lies left of the current top-left column, corners are recomputed
				// first so the border pass sees the new extent.
				if (ParentGrid.SelectedCells.TopLeftCell != null && this.ColumnIndex < ParentGrid.SelectedCells.TopLeftCell.PColumn.ColumnIndex)
				{
					this.ParentGrid.ReorderCellsInSelection();
				}
				ParentGrid.SelectedCells.ForceUpdateBorders();
				this.ParentGrid.Invalidate(true);
			}
		}
		#endregion

		#region methods
		public TColumn(GridControl grid, Column _Column, bool _Fixed)
		{
			this.ParentGrid = grid;
			TextStyle TS = TextStyles.GetStyle(this, this.ParentGrid.mView);
			Fixed = _Fixed;
			if (_Column.Parent.ResourceFlag)
			{
				ColumnType = ClassType.Resource;
			}
			else
			{
				ColumnType = ClassType.Task;
			}
			this.mColumn = _Column;
			if (grid.mFile != null)
			{
				// The custom field is looked up by field type in the resource or task table, and
				// only when the grid has a file.
				Custom = (mColumn.Parent.ResourceFlag) ? (CustomField)grid.mFile.Resource_Custom_Fields[mColumn.FieldType] : (CustomField)grid.mFile.Task_Custom_Fields[mColumn.FieldType];
			}

			if (this.mColumn == null)
			{
				throw new Exception("mColumn can't be null");
			}
			if (this.ParentGrid == null)
			{
				throw new Exception("ParentGrid can't be null");
			}
			mFont = ConvertMPP.Font(TS.CellFont);
			mColor = ConvertMPP.Color(TS.CellColor);
			// A font of size 9 or more sets the multiplier to 6.16 plus any excess over 9.16, so
			// size 10 gives 7.0. Smaller fonts leave it unchanged.
			if(mFont.Size >= 9)
			{
				WidthMultiplier = 6.16;
				WidthMultiplier += mFont.Size > 9.16 ? mFont.Size - 9.16 : 0;
			}
			SetTitle();
		}

		public void Refresh()
		{
			TextStyle TS = TextStyles.GetStyle(this, this.ParentGrid.mView);
			
			mFont = ConvertMPP.Font(TS.CellFont);
			mColor = ConvertMPP.Color(TS.CellColor);
			if(mFont.Size >= 9)
			{
				WidthMultiplier = 6.16;
				WidthMultiplier += mFont.Size > 9.16 ? mFont.Size - 9.16 : 0;
			}
		}

		public void SetTitle()
		{
			// Field type 65535 gets an empty title and zero width. Otherwise an explicit column
			// title wins, and image or indicator columns with no title keep whatever Title already
			// held.
			if (this.mColumn.FieldType != 65535)
			{
				HasImage = ((this.mColumn.FieldType == 205 && ColumnType == ClassType.Task) ||
				            (this.mColumn.FieldType == 86 && ColumnType == ClassType.Resource));
				bool hasIndicators = ((this.mColumn.FieldType == 23 && ColumnType == ClassType.Task) ||
				                      (this.mColumn.FieldType == 0 && ColumnType == ClassType.Resource));
				if (this.mColumn.Title != null && this.mColumn.Title != string.Empty)
				{
					Title = this.mColumn.Title;
				}
				else if (!HasImage && !hasIndicators)
				{
					if (ParentGrid.mFile != null)
					{
						// Lookup order: the file's task or resource column table (its custom name
						// if one is set), then the enterprise extra fields for extra columns, then
						// the static title table.
						if (ColumnType == ClassType.Task ?
							ParentGrid.mFile.ColumnsTask.ContainsKey(mColumn.FieldType) :
							ParentGrid.mFile.ColumnsResource.ContainsKey(mColumn.FieldType))
						{
							ColumnTitle colTitle = ColumnType == ClassType.Task ?
								ParentGrid.mFile.ColumnsTask[mColumn.FieldType] :
								ParentGrid.mFile.ColumnsResource[mColumn.FieldType];
							Title = colTitle.HasCustom ? colTitle.CustomName : colTitle.Name;
						}
						else if (this.mColumn.IsExtra)
						{
							Title = ColumnType == ClassType.Task ? (string) ParentGrid.mFile.Task_Enterprise_Extra_Fields[mColumn.FieldType] : (string)ParentGrid.mFile.Resource_Enterprise_Extra_Fields[mColumn.FieldType];
						}
						else
						{
							Title = ColumnType == ClassType.Task ? mColumnTitles.TASK_COLUMNS[this.mColumn.FieldType] : mColumnTitles.RESOURCE_COLUMNS[this.mColumn.FieldType];
						}
					}
					else
					{
						Title = ColumnType == ClassType.Task ? mColumnTitles.TASK_COLUMNS[this.mColumn.FieldType] : mColumnTitles.RESOURCE_COLUMNS[this.mColumn.FieldType];
					}
				}
			}
			else
			{
				Title = "";
				Width = 0;
			}
			// Alignment is AlignTitle minus 1, cast to StringAlignment. LineLimit is set only for
			// headers taller than 18, and word trimming only when header wrapping is on.
			mFormat = new StringFormat();
			mFormat.Alignment = (StringAlignment) (this.AlignTitle - 1);
			if (Height > 18)
			{
				mFormat.FormatFlags = StringFormatFlags.LineLimit;
			}

			if (HeaderWrapping)
			{
				mFormat.Trimming = StringTrimming.Word;
			}
		}
		
		public Column GetColumnBase()
		{
			return mColumn;
		}

		/// <summary>
		/// Points imageList at the shared ColumnImages and sets its transparent colour. Draw calls
		/// it every time an image header is painted.
		/// </summary>
		private void InitializeComponent()
		{
			imageList = ColumnImages;
			this.imageList.TransparentColor = Color.Transparent;
		}

		public static ImageList ColumnImages; 
		public void Draw(Graphics g, float x)
		{
			Draw(g, x, 0, false, 100, 100);
		}

		public float LocationX;
		public float LocationY;

		public void Draw(Graphics g, float x, float y, bool print, int xZoom, int yZoom, Pen hPen = null, Pen vPen = null)
		{
			LocationX = x;
			LocationY = y;
			// wScale is the smaller zoom as a fraction, capped at 1, and it sizes the border pens
			// and title insets. For example, zooms 80 and 120 give 0.8.
			int wMin = Math.Min(xZoom,  yZoom);
			float wScale = wMin/100f < 1f ? wMin / 100f : 1f;
			if (Width > 0)
			{
				if (mFont == null)
				{
					mFont = new Font("Arial", 7.9f);
				}

				if (mFormat == null)
				{
					mFormat = new StringFormat();
				}
				Font tFont = mFont;
				// mFont is swapped for a zoom-scaled copy while drawing and restored from tFont
				// after the title is drawn.
				mFont = new Font(tFont.Name, tFont.Size*yZoom/100f, tFont.Style, tFont.Unit);
				var brush = new SolidBrush(print? Color.White : Selected ? Color.FromArgb(231, 227, 231) : Color.White);
				var rect = new RectangleF(x, y, Width*xZoom/100f, Height*yZoom/100f);
				g.FillRectangle(brush, rect);
				// When printing, given pens draw only the bottom and right edges, and a light grey
				// box is drawn if either pen is missing. On screen a raised 3D border is used.
				if (print)
				{
					if (hPen == null || vPen == null)
					{
						ControlPaint.DrawBorder(
							new Pen(Color.LightGray, wScale),
							g, new Rectangle(rect.Left - wScale, rect.Top, rect.Width + wScale, rect.Height), Color.LightGray,
							ButtonBorderStyle.Solid);
					}
					else
					{
						hPen.Width = wScale;
						vPen.Width = wScale;
						g.DrawLine(hPen, rect.Left, rect.Top + rect.Height - wScale, rect.Left + rect.Width, rect.Top + rect.Height - wScale);
						g.DrawLine(vPen, rect.Left + rect.Width - wScale, rect.Top, rect.Left + rect.Width - wScale, rect.Top + rect.Height - wScale);
					}
				}
				else
				{
					ControlPaint.DrawBorder3D(g, new Rectangle(rect.X, rect.Y, rect.Width, rect.Height), Border3DStyle.RaisedInner);
				}

				// Checking this to see if this form is active/focused....
				var isActive = ParentGrid.ScreenControlParent == null || !ParentGrid.ScreenControlParent.IsLower;
				if (HasImage)
				{
					InitializeComponent();
					// Image headers draw the list's first image at a zoom-scaled offset of (2,3)
					// instead of the title.
					RectangleF rect1 = new RectangleF(x + 2 * xZoom / 100f, y + 3 * yZoom / 100f, imageList.Images[0].Width * xZoom / 100f, imageList.Images[0].Height * yZoom / 100f);
					g.DrawImage(imageList.Images[0], rect1);
				}
				else
				{
					
					// Insets the title 2*wScale at top and bottom and widens it by wScale.
					rect.Y += 2 * wScale;
					rect.Width += wScale;
					rect.Height -= 4 * wScale;
					// On screen the flags are reset to 0, dropping the LineLimit set by SetTitle.
					// Printing adds NoWrap to whatever flags are already set.
					if (!print)
					{
						mFormat.FormatFlags = 0;
					}
					if (print)
					{
						mFormat.FormatFlags |= StringFormatFlags.NoWrap;
					}
					if (Title != null)
					{
						try
						{
							if (Global.Platform == Platform.Windows || Global.Platform == Platform.IOS)
							{
								// On Windows and iOS, Calibri of size 10 or more is drawn 2 points
								// smaller.
								if (mFont.Name.ToLowerInvariant() == "calibri" && mFont.Size >= 10)
								{
									mFont = new Font(mFont.Name, mFont.Size - 2, mFont.Style);
								}
							}
							if (Global.app.upperView.View != null)
							{
								var columnAutoFilter = Global.app.upperView.View.AutoFilter.Columns[FieldType] as ColumnAutoFilter;
								// The title turns blue when the field's auto-filter is active or
								// the tree filter is on for it, and the grid is active.
								if (columnAutoFilter != null &&
									(columnAutoFilter.IsActive ||
									    ParentGrid.mView.AutoFilter.TreeFilterInstance.IsFilterOn(columnAutoFilter.FieldType)) &&
								    isActive)
								{
									g.DrawString(Title, mFont, new SolidBrush(Color.Blue), rect, mFormat);
								}
								else
								{
									g.DrawString(Title, mFont, new SolidBrush(mColor), rect, mFormat);
								}
							}
							else
							{
								g.DrawString(Title, mFont, new SolidBrush(mColor), rect, mFormat);
							}
						}
						catch
						{
						}
						
					}
				}

				mFont = tFont;
				
				// The button shows when the file's auto-filter is on or the grid is in the task
				// update configurator, and only for an active grid. Field 144 on the task update
				// configurator screen gets no auto-filter. The last argument requests the
				// auto-filter kind outside the configurator.
				var isAutoFilter = ParentGrid.mFile != null && ParentGrid.mFile.AutoFilterActive && Global.app.upperView.View != null;
				if (ParentGrid.mFile != null && ParentGrid.mFile.ActiveViewData != null && ParentGrid.mFile.ActiveViewData.ScreenType == ScreenTypes.TaskUpdadeConfigurator && FieldType == 144)
				{
					isAutoFilter = false;
				}
				RightButton_Activate(((isAutoFilter || ParentGrid.InTaskUpdateConfigurator) && isActive), (int) x, (int) y, !ParentGrid.InTaskUpdateConfigurator);
			}
		}

		public void RightButton_Activate(bool Active, int x)
		{
			// Uses the Y position stored by the last Draw.
			RightButton_Activate(Active, x, (int)LocationY);
		}

		public void RightButton_Activate(bool Active, int x, int y, bool autoFilter = true)
		{
			// Needs at least one button factory and a native grid; without them nothing changes.
			if (TAutoFilterButton.BuildAutofilterButton == null && TaskUpdateEditableButton.BuildTaskUpdateEditableButton == null)
			{
				return;
			}
			if(ParentGrid.NativeGrid == null)
			{
				return;
			}
			// A button is built on first activation: the auto-filter kind if requested and
			// available, otherwise the task update kind.
			if (Active && RightButton == null)
			{
				if (autoFilter && TAutoFilterButton.BuildAutofilterButton != null)
				{
					RightButton = TAutoFilterButton.BuildAutofilterButton(ParentGrid, this);
				}
				else
				{
					RightButton = TaskUpdateEditableButton.BuildTaskUpdateEditableButton(ParentGrid, this);
				}
			}

			// An existing button of the other kind is disposed and rebuilt, so the button follows
			// the mode passed in.
			if (autoFilter && RightButton is TaskUpdateEditableButton && TAutoFilterButton.BuildAutofilterButton != null)
			{
				RightButton.Dispose();
				RightButton = TAutoFilterButton.BuildAutofilterButton(ParentGrid, this);
			}
			else if (!autoFilter && RightButton is TAutoFilterButton)
			{
				RightButton.Dispose();
				RightButton = TaskUpdateEditableButton.BuildTaskUpdateEditableButton(ParentGrid, this);
			}
			// An active button is moved to the header's rectangle on every call. An inactive one
			// is disposed and dropped.
			if (Active)
			{
				int xPos = x;
				int yPos = y;
				int w = Width;
				int h = Height;
				RightButton.ButtonVisible = Active;
				RightButton.FieldType = FieldType;
				RightButton.SetNewPosition(xPos, yPos, w, h);
			}
			else
			{
				if(RightButton != null)
				{
					RightButton.Dispose();
					RightButton = null;
				}
			}
		}

		public override string ToString()
		{
			// Commas become spaces, so "Cost, Total" gives "Cost  Total". A null title gives an
			// empty string.
			return Title?.Replace(",", " ") ?? "";
		}
		#endregion

		#region Dispose
		public void Dispose()
		{
			// Clears the cell list, unlinks the image list without disposing it, and disposes the
			// current font.
			this.Cells.Clear();
			if (imageList != null)
			{
				imageList = null;
			}
			if (mFont != null)
			{
				mFont.Dispose();
			}
		}
		#endregion
	}
}
