// Stand-in of Syncfusion.SfChart.XForms: a chart view that holds its series, axes and legend (nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
	/// <summary>A chart: its series (which take its binding context), its axes and its legend.</summary>
	public class SfChart : View
	{
		public static readonly BindableProperty PrimaryAxisProperty = BindableProperty.Create(nameof(PrimaryAxis), typeof(ChartAxis), typeof(SfChart));
		public static readonly BindableProperty SecondaryAxisProperty = BindableProperty.Create(nameof(SecondaryAxis), typeof(ChartAxis), typeof(SfChart));
		public static readonly BindableProperty LegendProperty = BindableProperty.Create(nameof(Legend), typeof(ChartLegend), typeof(SfChart));

		public SfChart()
		{
			Series.CollectionChanged += (sender, e) =>
			{
				foreach (var series in e.NewItems?.OfType<ChartSeries>() ?? Enumerable.Empty<ChartSeries>()) SetInheritedBindingContext(series, BindingContext);
			};
		}

		public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();

		/// <summary>Whether the chart runs licensed; it shows the unlicensed notice otherwise.</summary>
		public bool IsLicensed => Licensing.SyncfusionLicenseProvider.IsLicensed;

		public ChartAxis PrimaryAxis { get => (ChartAxis)GetValue(PrimaryAxisProperty); set => SetValue(PrimaryAxisProperty, value); }
		public ChartAxis SecondaryAxis { get => (ChartAxis)GetValue(SecondaryAxisProperty); set => SetValue(SecondaryAxisProperty, value); }
		public ChartLegend Legend { get => (ChartLegend)GetValue(LegendProperty); set => SetValue(LegendProperty, value); }

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (var series in Series) SetInheritedBindingContext(series, BindingContext);
		}
	}

	public class ChartSeriesCollection : ObservableCollection<ChartSeries> { }

	/// <summary>A data series: its items and label.</summary>
	public abstract class ChartSeries : BindableObject
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));
		public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(ChartSeries));

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
	}

	/// <summary>A series of x/y points read from its items by the binding paths (property names).</summary>
	public abstract class XyDataSeries : ChartSeries
	{
		public static readonly BindableProperty XBindingPathProperty = BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(XyDataSeries));
		public static readonly BindableProperty YBindingPathProperty = BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(XyDataSeries));

		public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }
		public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }

		/// <summary>The points the series plots: each item's x and y values by the binding paths.</summary>
		public IReadOnlyList<(object X, double Y)> Points =>
			ItemsSource?.Cast<object>().Select(item => (Read(item, XBindingPath), Convert.ToDouble(Read(item, YBindingPath) ?? 0.0))).ToList()
			?? new List<(object, double)>();

		static object Read(object item, string path)
		{
			if (item == null || string.IsNullOrEmpty(path)) return null;
			foreach (var name in path.Split('.')) item = item?.GetType().GetProperty(name)?.GetValue(item);
			return item;
		}
	}

	public class LineSeries : XyDataSeries { }

	public class ColumnSeries : XyDataSeries { }

	/// <summary>An axis with its title.</summary>
	public abstract class ChartAxis : BindableObject
	{
		public ChartAxisTitle Title { get; set; }
	}

	public class CategoryAxis : ChartAxis { }

	public class NumericalAxis : ChartAxis
	{
		public double? Minimum { get; set; }
		public double? Maximum { get; set; }
		public double? Interval { get; set; }
	}

	public class ChartAxisTitle : BindableObject
	{
		public string Text { get; set; }
	}

	public class ChartLegend : BindableObject
	{
		public bool IsVisible { get; set; } = true;
	}
}
