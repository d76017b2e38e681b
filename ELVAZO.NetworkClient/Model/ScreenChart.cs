/*
 * A screen element that adds only a chart type to what ScreenElement provides.
 */
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
	public class ScreenChart : ScreenElement
	{
		
		#region Properties
		private ChartType _chartType;
		/// <summary>
		/// Gibt an, um welche Art von Grafik es sich handelt
		/// </summary>
		public ChartType ChartType
		{
			get { return _chartType; }
			set { _chartType = value; }
		}
		#endregion
	}
}
