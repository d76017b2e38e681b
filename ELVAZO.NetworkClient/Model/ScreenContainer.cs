/*
 * A screen element holding a container's records, its column definitions, a sub-record flag, a
 * default popup function and a queue of record actions to run later. The constructor creates empty
 * lists and an empty queue. Because the collection properties have private setters, callers fill
 * them in place and never get null from a new instance.
 */
namespace ELVAZO.NetworkClient.Model
{
	using System.Collections.Generic;
	using System.Linq;
	using ELVAZO.NetworkClient.Model.Actions;

	/// <summary>
	/// Datencontainer.
	/// </summary>
	public class ScreenContainer : ScreenElement
	{    
		#region Properties
        
		/// <summary>
		/// Anzahl der in einem Container darzustellenden Zeilen.
		/// </summary>
		public List<ScreenRecord> Records { get; private set; }

		/// <summary>
		/// Anzahl der Spalten eines Containers. Es kann sein, dass ein Datenstring mehrere Spalten enthält
		/// </summary>
		public List<ScreenColumn> Columns { get; private set; }

		/// <summary>
		/// Enthält die Info, ob in den Containern weitere Einträge angezeigt werden sollen.
		/// </summary>
		public bool HasSubRecords { get; set; }
		
		/// <summary>
		/// Holds the default "function" used for handling records (double click only, aka "S").
		/// </summary>
		/// <seealso cref="ScreenHandler.OnDefaultPopupFunctionResult"/>
		public ScreenFunction DefaultPopup { get; set; }

		/// <summary>
		/// Contains a queue of record actions having to be executed after the corresponding
		/// enter action has completed and every corresponding data was received.
		/// 
		/// This is used whenever needed since the NC protocol requires that when sending the
		/// first new enter after a scrolling action has been executed
		/// that the correct page index has to be sent which equals (last page + number of scrolls).
		/// 
		/// I.e. when moving a record to a certain position a PageIndex != 0 is sent.
		/// This results in another NetworkClient "bug" - the next retrieved data will be the
		/// data; from this point onwards.
		/// Example:
		/// User selects new page and sets cursor to line 10. This will request page 1 and set selection
		/// to line 9 locally.
		/// The server however has reported already that the page begins with line 6.
		/// After the new data is sent by the server the first record will be line 6.
		/// 
		/// Therefore we have to move the selection down the page after the page navigation has completed.
		/// </summary>
		public Queue<RecordAction> ScheduledRecordActions { get; private set; }
		#endregion

		#region Public Interface

		/// <summary>
		/// DefaultPopup stays null until it is assigned. The action queue is first-in first-out, so
		/// scheduled actions are dequeued in the order they were added.
		/// </summary>
		public ScreenContainer()
		{
			this.Records        = new List<ScreenRecord>();
			this.Columns        = new List<ScreenColumn>();
			this.HasSubRecords  = false;
			this.ScheduledRecordActions = new Queue<RecordAction>();
		}
		#endregion
	}
}
