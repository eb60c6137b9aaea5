/*
 * Saved data carries a tag and a timestamp. It converts to and from JSON as a string or a
 * dictionary, and each direction has a separate additional-data variant.
 */
using System.Collections.Generic;

namespace TdF.Player {
	public interface ISavedData
	{
		string Tag { get; set; }
		string Timestamp { get; set; }

		#region ISavedData
		string SaveToJSON();
		string SaveToJSONAdditionalData();
		
		Dictionary<string, object> SaveToJSONObject();
		Dictionary<string, object> SaveToJSONObjectAdditionalData();

		void LoadFromJSON(string json);
		void LoadFromJSONAdditionalData(string json);
		
		void LoadFromJSONObject(System.Object json);
		void LoadFromJSONObjectAdditionalData(System.Object json);
		#endregion
	}
}
