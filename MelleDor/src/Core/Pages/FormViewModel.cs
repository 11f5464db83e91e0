/*
 * Adds nothing to BaseViewModel beyond a parameterless constructor.
 */
using Xamarin.Forms;
using MelleDor.XForms;

namespace MelleDor.Core.Pages
{
	public class FormViewModel: BaseViewModel
	{
		public FormViewModel()
		{
		}
	}
}
