/*
 * Describes one print job, built only through its constructor, which copies each argument and
 * derives a short job name from the file name. Quantity, offsets and ids are kept as the strings
 * given, with no parsing.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Models
{
	public class Job
	{
		public string job_number { get; set; }
		public string file_name { get; set; }
		public string job_name { get; set; }
		public string color { get; set; }
		public string artwork_file_path { get; set; }
		public string pallet { get; set; }
		public bool fleece { get; set; }
		public bool neck_tag { get; set; }
		public bool sleeve_print { get; set; }
		public string quantity { get; set; }
		public string x_offset { get; set; }
		public string y_offset { get; set; }
		public string barcode_id { get; set; }
		public string account_id { get; set; }

		/// <summary>
		/// barcode_id and account_id default to empty strings when the caller leaves them out.
		/// </summary>
		public Job(string job_number, string file_name, string color, string artwork_file_path, string pallet, bool fleece, bool neck_tag, bool sleeve_print, string quantity, string x_offset, string y_offset, string barcode_id = "", string account_id = "")
		{
			this.job_number = job_number;
			this.file_name = file_name;
			// job_name is computed once here, so a later change to file_name does not update it.
			this.job_name = CleanupJobName(file_name);
			this.color = color;
			this.artwork_file_path = artwork_file_path;
			this.pallet = pallet;
			this.fleece = fleece;
			this.neck_tag = neck_tag;
			this.sleeve_print = sleeve_print;
			this.quantity = quantity;
			this.x_offset = x_offset;
			this.y_offset = y_offset;
			this.barcode_id = barcode_id;
			this.account_id = account_id;
		}

		/// <summary>
		/// Drops the directory and extension, turns spaces into underscores, and caps the result at
		/// 60 characters, so "C:\art\My Shirt Front.png" becomes "My_Shirt_Front".
		/// </summary>
		private string CleanupJobName(string file_name)
		{
			string job_name = Path.GetFileNameWithoutExtension(file_name);
			job_name = job_name.Replace(' ', '_');
			// A name of exactly 60 characters passes unchanged, and a longer one keeps only its
			// first 60.
			job_name = job_name.Length < 60 ? job_name : job_name.Substring(0, 60);
			return job_name;
		}
	}
}
