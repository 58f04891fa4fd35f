/*
 * Holds ten integer printer settings that can be read and written either by name or by position
 * through an integer indexer; the constructor clears all of them to zero.
 */
using System;

namespace sprncore
{
	public class SPrnSettings
	{
		public int blank_len { get; set; }
		public int blank_width { get; set; }
		public int blank_nr_offs { get; set; }
		public int left_offs { get; set; }
		public int first_line_offs { get; set; }
		public int bcode1_offs { get; set; }
		public int bcode2_offs { get; set; }
		public int interline { get; set; }
		public int notch_shift { get; set; }
		public int log_left_margin { get; set; }

		public void Clear()
		{
			blank_len = 0;
			blank_width = 0;
			blank_nr_offs = 0;
			left_offs = 0;
			first_line_offs = 0;
			bcode1_offs = 0;
			bcode2_offs = 0;
			interline = 0;
			notch_shift = 0;
			log_left_margin = 0;
		}

		/// <summary>
		/// Positions follow the order of the properties: 0 is blank_len and 9 is log_left_margin.
		/// Any other index throws IndexOutOfRangeException on both get and set.
		/// </summary>
		public int this[int idx]
		{
			get
			{
				int v = 0;
				switch (idx)
				{
				case 0: v = blank_len; break;
				case 1: v = blank_width; break;
				case 2: v = blank_nr_offs; break;
				case 3: v = left_offs; break;
				case 4: v = first_line_offs; break;
				case 5: v = bcode1_offs; break;
				case 6: v = bcode2_offs; break;
				case 7: v = interline; break;
				case 8: v = notch_shift; break;
				case 9: v = log_left_margin; break;
				default: throw new IndexOutOfRangeException("Неверное значение индекса параметра БПУ");
				}
				return v;
			}
			set
			{
				switch (idx)
				{
				case 0: blank_len = value; break;
				case 1: blank_width = value; break;
				case 2: blank_nr_offs = value; break;
				case 3: left_offs = value; break;
				case 4: first_line_offs = value; break;
				case 5: bcode1_offs = value; break;
				case 6: bcode2_offs = value; break;
				case 7: interline = value; break;
				case 8: notch_shift = value; break;
				case 9: log_left_margin = value; break;
				default: throw new IndexOutOfRangeException("Неверное значение индекса параметра БПУ");
				}
			}
		}
		
		public SPrnSettings()
		{
			Clear();
		}
	}
}
