/*
 * Binds MyControl's items to an OData instant-feedback source that queries the API's MstCompanies
 * set, with each outgoing request carrying the current bearer token. The DataContext is an
 * anonymous object exposing a wait indicator view model, which the private start and stop helpers
 * toggle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core.ServerMode;
using DevExpress.Xpf.Grid;
using Microsoft.OData.Client;
using Newtonsoft.Json;
using Nordetra.Helpers;
using Nordetra.Models;
using Nordetra.Repository;
using Nordetra.Services;
using Nordetra.ViewModels;
using Default;
using Microsoft.Win32;

namespace Nordetra.Views.Login
{
	public partial class TestView : UserControl
	{
		private readonly WaitIndicatorVm _waitIndicatorVm;

		public TestView()
		{
			InitializeComponent();
			// The field keeps a typed reference to the same instance that bindings reach through
			// the anonymous DataContext.
			var t = new { WaitIndicatorVm = new WaitIndicatorVm() };
			_waitIndicatorVm = t.WaitIndicatorVm;


			var dataSource = new ODataInstantFeedbackDataSource();
			var container = new Container(new Uri(Branding.ApiBaseUri));
			container.BuildingRequest += OnBuildingRequest;

			// Rows are keyed by Id; setting Handled marks the query as supplied here.
			dataSource.GetSource += (d, e) => { e.KeyExpressions = new[] { "Id" };
				e.Query = container.MstCompanies;
				e.Handled = true;
			};

			MyControl.ItemsSource = dataSource.Data;
			DataContext = t;
		}

		/// <summary>
		/// Reads the token for each request, so a token replaced after construction is still used.
		/// </summary>
		private void OnBuildingRequest(object sender, BuildingRequestEventArgs e)
		{
			e.Headers.Add("Authorization",
				"Bearer " + AuthenticationToken.AccessToken);
		}

		private void StartIndicator()
		{
			_waitIndicatorVm.IsWaitIndicatorVisible = true;
		}

		private void StopIndicator()
		{
			_waitIndicatorVm.IsWaitIndicatorVisible = false;
		}
	}
}
