/*
 * Loads named text data files into a key-to-text map and tracks completion through the manager
 * status, which is Shutdown during a load and Started once every file has reported in. Refresh
 * starts one coroutine per configured pair and per extra file registered from API responses. Each
 * coroutine prefers a local override under DataOverride and otherwise downloads from the server
 * URL. API responses are also merged into a JSON blob, which GetJSONData reads by path, and they
 * wake registered listeners whose field appears in the response.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using DorvaDex;
using DorvaDex.Data;

[AddComponentMenu("Synapse/Managers/Data Manager")]
public class DataManager : AbstractManager
{
	[SerializeField]
	
	private Pair[] dataFiles;
	
	private Dictionary<string, List<string> > extraDataFiles;
	[SerializeField]
	private bool useJSONDataBlob;

	private string tutorialFile;
	private string missionFile;


	private int _itemsLoaded;
	private int _itemsToLoad;
	private bool _isLoading;
	private Dictionary<string, string> dataMap;
	
	private JSONObject jsonDataBlob = new JSONObject(JSONObject.Type.OBJECT);
	
	private HashSet<APIResponseListener> listeners = new HashSet<APIResponseListener>();
	
	public override void PreInit()
	{
	}
	
	public override void Startup()
	{
		dataMap = new Dictionary<string, string>();
		Refresh();
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	public override void OnAPIResponse(JSONObject json)
	{
		// Extra files and the tutorial and mission names taken here apply only on the next
		// Refresh, which rebuilds the pair URLs and the load count.
		if(json.HasField("extra_data")){
			var extraDatas = json.GetField("extra_data").list;
			foreach(var data in extraDatas){
				AddDataFile(data.ToJSONString("key"), data.ToJSONString("file"));
			}
		}
		if(json.HasField("tutorial_file"))
			tutorialFile = json.ToJSONString("tutorial_file","tutorial1.xml");
		if(json.HasField("mission_file"))
			missionFile = json.ToJSONString("mission_file", "missions.xml");
		if(useJSONDataBlob)
        {
			UpdateJSONDataBlob(json);
			// Listeners are copied out first so that a Respond which adds or removes listeners
			// does not alter the set while it is being enumerated.
			List<APIResponseListener> toRespond = new List<APIResponseListener>();
			foreach(APIResponseListener listener in listeners)
			{
				if(json.HasField(listener.Field))
					toRespond.Add(listener);
			}
			foreach(APIResponseListener listener in toRespond)
			{
				if(listener.IsListening)
					listener.Respond();
			}
		}
	}

	public void AddDataFile(string key, string file) {
		if(extraDataFiles == null)
			extraDataFiles = new Dictionary<string, List<string>>();
		if(!extraDataFiles.ContainsKey(key))
			extraDataFiles[key] = new List<string>();
		// Duplicates are kept, so a file registered twice is loaded and counted twice. Extra files
		// are stored in dataMap under their own file name.
		extraDataFiles[key].Add(file);
	}

	public string GetData(string key) {
		if (dataMap.ContainsKey(key))
			return dataMap[key];
		return string.Empty;
	}
	public List<string> GetExtraDataList(string key) {
		var files = new List<string>();
		if (extraDataFiles != null && extraDataFiles.ContainsKey(key)) {
			extraDataFiles[key].ForEach(delegate(string obj) {
				files.Add (GetData(obj));	
			});
		}
		return files;
	}

	public void Refresh() {
		if (_isLoading) {
			return;
		}
		
		_isLoading = true;
		_status = TManagerStatus.Shutdown;
		_itemsLoaded = 0;
		if(!string.IsNullOrEmpty(tutorialFile)){
			// Replaces the first pair with this key: for example, a tutorialFile of "t2.xml" turns
			// its URL into "assets/t2.xml".
			for(int i = 0; i < dataFiles.Length; i++){
				if(dataFiles[i].key == "tutorial"){
					dataFiles[i] = new Pair(){key = "tutorial", xmlUrl = "assets/"+tutorialFile};
					break;
				}
			}
		}
		if(!string.IsNullOrEmpty(missionFile)){
			for(int i = 0; i < dataFiles.Length; i++){
				if(dataFiles[i].key == "missions"){
					dataFiles[i] = new Pair(){key = "missions", xmlUrl = "assets/"+missionFile};
					break;
				}
			}
		}
		// The whole count is taken before any load starts, so files that load at once, or extra
		// files added during the load, cannot change when loading completes.
		_itemsToLoad = dataFiles.Length;
		if (extraDataFiles != null) {
			foreach (var filelist in extraDataFiles.Values)
				_itemsToLoad += filelist.Count;
		}
		foreach (Pair pair in dataFiles) {
			StartCoroutine(LoadData(pair.xmlUrl, pair.key));
		}
		if(extraDataFiles != null){
			foreach(var filelist in extraDataFiles.Values){
				filelist.ForEach (delegate(string obj) {
					StartCoroutine(LoadData(obj, obj));
				});
			}
		}
	}

	private IEnumerator LoadData(string resourceURL, string key) {
		float startTime = Time.time;
		// A URL such as "assets/missions.xml" becomes "missions", so the override looked up is the
		// Resources path DataOverride/missions.
		var fileName = resourceURL.Replace("assets/","").Replace(".xml","");
		var localFile = Resources.Load<TextAsset>("DataOverride/"+fileName);
		if(localFile != null){
			dataMap[key] = localFile.text;
		}else{
			var www = DorvaDex.AbstractManagers.WWW.Begin(string.Format("{0}{1}?p={2}", AppInfo.SynapseServerUrl, resourceURL, System.DateTime.Now.Ticks));
			yield return www;
			
			Debug.Log("Loading XML " + key + " took " + (Time.time - startTime) + " seconds");
			
			if(www.error != null) {
				// A failed download restarts in a new coroutine and exits without calling
				// OnLoaded, so each file is counted once, on success, and loading stays incomplete
				// until every retry succeeds.
				StartCoroutine(LoadData(resourceURL, key));
				yield break;
			}
			
			dataMap[key] = www.text;
		}

		OnLoaded();
	}

	private void OnLoaded() {
		_itemsLoaded++;
		// With 3 pairs and 2 extra files, _itemsToLoad is 5, and the fifth success sets the status
		// to Started.
		if (_itemsLoaded >= _itemsToLoad) {
			OnComplete();
		}
	}

	private void OnComplete() {
		_isLoading = false;
		_status = TManagerStatus.Started;
	}

	[System.Serializable]
	private struct Pair {
		public string key;
		public string xmlUrl;
	}
	
	private void UpdateJSONDataBlob(JSONObject json)
	{
		for(int i = 0; i < json.list.Count; ++i)
		{
			JSONObject jsonDataSet = (JSONObject)json.list[i];
			// Each top-level field of the response is stored under its own key, so a later
			// response with the same key replaces that part of the blob.
			jsonDataBlob.SetField(jsonDataSet.Key, jsonDataSet);
		}
	}
	
	/// <summary>
	/// Splits a path on backslashes into keys. A &lt;...&gt; section is parsed recursively and
	/// resolved through GetJSONData, and its string value is used as one key. For
	/// "items\&lt;cfg\cur&gt;\name", where cfg.cur holds "sword", the keys are items, sword and
	/// name. The recursion leaves i just after '&gt;', and the outer ++i then skips the backslash
	/// that follows.
	/// </summary>
	private List<string> ParsePath(string fieldPath, ref int i)
	{
		List<string> keys = new List<string>();
		StringBuilder sb = new StringBuilder();
		while (i < fieldPath.Length)
		{
			if (fieldPath[i] == '\\')
			{
				keys.Add(sb.ToString());
				sb = new StringBuilder();
			}
			else if (fieldPath[i] == '<')
			{
				++i;
				keys.AddRange(ParsePath(fieldPath, ref i));
			}
			else if (fieldPath[i] == '>')
			{
				++i;
				keys.Add(sb.ToString());
				sb = new StringBuilder(this.GetJSONData(string.Join("\\", keys.ToArray())).StringValue);
				keys.Clear();
				break;
			}
			else
			{
				sb.Append(fieldPath[i]);
			}
			++i;
		}
		keys.Add(sb.ToString());
		return keys;
	}
	
	public JSONObject GetJSONData(string fieldPath)
	{
		JSONObject current = this.jsonDataBlob;
		int i = 0;
		List<string> keys = ParsePath(fieldPath, ref i);
		for(int ki = 0; ki < keys.Count; ++ki)
		{
			// Any missing key ends the walk with null rather than a partial result.
			if (!current.TryGetField(keys[ki], out current))
            {
				return null;
			}
		}
		return current;
	}
	
	public void AddListener(APIResponseListener listener)
	{
		listeners.Add(listener);
	}
	
	public void RemoveListener(APIResponseListener listener)
	{
		listeners.Remove(listener);
	}
}
