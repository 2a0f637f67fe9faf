/*
 * Tests the progress dialog and SampleCreator's argument checks without any database. The dialog
 * must show, return the status text it was given and centre itself over a parent form.
 * CreateSamples must throw ArgumentException when it has no creator or has a creator that was
 * never connected, and in that case no status is ever set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ADONETUtilities;
using Xunit;

// The dialogs and the shared sample databases are not for parallel tests
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ADONETUtilities.Tests
{
	public class SampleCreatorTests
	{
		[Fact]
		public void ProgressDialogShowsStatusCentredOverParent()
		{
			using(Form oParent = new Form())
			using(ProgressDialog dlg = new ProgressDialog())
			{
				dlg.Show();
				Assert.True(dlg.Visible);
				Assert.Equal(new Size(16, 16), dlg.Icon.Size);

				dlg.StatusText = "Creating table Classes";
				Assert.Equal("Creating table Classes", dlg.StatusText);

				oParent.StartPosition = FormStartPosition.Manual;
				oParent.SetBounds(100, 50, 400, 300);
				dlg.CenterOverParent(oParent);
				// With the parent at 100,50 sized 400 by 300, its centre is 300,200, and the
				// dialog's centre must land on it.
				Assert.Equal(oParent.Left + oParent.Width/2, dlg.Left + dlg.Width/2);
				Assert.Equal(oParent.Top + oParent.Height/2, dlg.Top + dlg.Height/2);
			}
		}

		[Fact]
		public void CreateSamplesRefusesMissingOrUnconnectedCreator()
		{
			Assert.Throws<ArgumentException>(() => new SampleCreator().CreateSamples());

			using(ProgressDialog dlg = new ProgressDialog())
			{
				SampleCreator oSampleCreator = new SampleCreator(dlg, new SQLServerCreator());
				Assert.Throws<ArgumentException>(() => oSampleCreator.CreateSamples());
				// Nothing was started: no status was ever shown
				Assert.Equal("", dlg.StatusText);
			}
		}
	}
}
