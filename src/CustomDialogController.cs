/*
 * A view controller whose only behavior is to dismiss itself through Presentor when its button
 * action fires. Presentor must be set by the controller that presents it.
 */
using System;

using AppKit;
using Foundation;

namespace MacMBoxExport
{
	[Register("CustomDialogController")]
	public class CustomDialogController : NSViewController
	{
		/// <summary>
		/// Backing field for Presentor; if it is null, ButtonClick throws.
		/// </summary>
		NSViewController _presentor;
		#region Constructors

		// Called when created from unmanaged code
		public CustomDialogController(IntPtr handle) : base(handle)
		{
		}
		#endregion

		//strongly typed view accessor
		public NSViewController Presentor
		{
			get
			{
				return this._presentor;
			}
			set
			{
				this._presentor = value;
			}
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
		}

		[Action("ButtonClick:")]
		void ButtonClick(NSObject sender)
		{
			Presentor.DismissViewController(this);
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
