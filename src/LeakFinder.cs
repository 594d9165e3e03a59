using UnityEngine;
using System;
using System.Collections.Generic;

// Usage: Call FirstSample at the start of a level, then SampleAndReport which will compare the first sample with the second.
// If there is any difference, output will be logged.
// For newly created objects, Texture2Ds etc should get listet with sizeInformation.
public class LeakFinder<T> where T : UnityEngine.Object
{
	Dictionary<string, int> lastSamples = null;
	
	public void FirstSample()
	{
		lastSamples = Sample();
	}
	
	Dictionary<string, int> Sample()
	{
		// Counts are grouped by description, so identical objects collapse into one key.
		T[] allObj = Resources.FindObjectsOfTypeAll(typeof(T)) as T[];
		if(allObj == null)
			allObj = new T[]{};
		
		Debug.Log("Found " + allObj.Length + " samples of type " + typeof(T));
		Dictionary<string,int> samples = new Dictionary<string,int>();
		for(int i = 0; i < allObj.Length; i++)
		{
			string id = Describe(allObj[i]);
			
			int s;
			if(!samples.TryGetValue(id, out s))
				s = 0;
			samples[id] = s + 1;
		}
		return samples;
	}
	
	public void SampleAndReport()
	{
		Dictionary<string,int> samples = Sample();
		
		// If FirstSample was never called, the first report only records a baseline.
		if(lastSamples == null)
		{
			lastSamples = samples;
			return;
		}
		
		// We need to sort them for easier comparison
		List<string> keys = new List<string>();
		foreach(KeyValuePair<string,int> kp in samples) keys.Add(kp.Key);
		keys.Sort();
		
		Debug.Log("Report about type " + typeof(T) + " =======================================");
		for(int i = 0; i < keys.Count; i++)
		{
			string k = keys[i];
			int s;
			if(!lastSamples.TryGetValue(k, out s))
				s = 0;
			
			int ss = samples[k];
			if(ss > s)
			{
				// Increasing!!!!
				Debug.Log(ss + " named " + k + " was " + s + " before "); 
			}
		}
		
		// And report lower values as well for missing comparisons, but at a lesser level so we can ignore them
        // (Usually means all instances of a now removed level has been unloaded, which is normal)
		List<string> lastKeys = new List<string>();
		foreach(KeyValuePair<string,int> kp in lastSamples) lastKeys.Add(kp.Key);
		lastKeys.Sort();
		
		Debug.Log("Clean up: -----------------------------");
		for(int i = 0; i < lastKeys.Count; i++)
		{
			string k = lastKeys[i];
			int s = lastSamples[k];
			int ss;
			if(!samples.TryGetValue(k, out ss))
				ss = 0;
			
			if(ss < s)
			{
				// Decreasing seems okay
				Debug.Log(s + " named " + k + " reduced to " + ss);
			}
		}
		
		lastSamples = samples;
	}
	
	string Describe(T obj)
	{
		string basic = obj.GetType().ToString() + " " + obj.name;
		
		Mesh m = obj as Mesh;
		if(m != null)
		{
			return basic + " verts " + m.vertices.Length + " tris " + m.triangles.Length + " uv: " + (m.uv != null && m.uv.Length != 0) + " colors " + (m.colors != null && m.colors.Length != 0) + " tangents " + (m.tangents != null && m.tangents.Length != 0) + " normals " + (m.normals != null && m.normals.Length != 0);
		}
		
		Texture2D t = obj as Texture2D;
		if(t != null)
		{
			return basic + " size " + t.width + "x" + t.height + " format " + t.format;
		}
		else
		{
			RenderTexture rt = obj as RenderTexture;
			if(rt != null)
			{
				return basic + " size " + rt.width + "x" + rt.height + " format " + rt.format;
			}
		}
		
		// All objects other than meshes and textures fall into two buckets, and the z prefix sorts
		// them last.
		if(obj.name.StartsWith("Unity"))
			return "zUnity stuff";
		
		return "zUnhandled object";
	}
	
	Dictionary<string,List<T>> ListToDict(List<T> l)
	{
		Dictionary<string,List<T>> d = new Dictionary<string, List<T>>();
		for(int i = 0; i < l.Count; i++)
		{
			T m = l[i];
			string name = m.name;
			
			name += Describe(m);
			
			List<T> list;
			
			if (!d.TryGetValue(name, out list))
			{
				list = new List<T>();
				d[name] = list;
			}
			list.Add(m);
		}
		return d;
	}
}
