/*
 * Fetches mnemonics and spoken audio for words over the network, loads local clips, and plays
 * sounds only when the user has sound on. DownNetAudio is a coroutine. It builds the queue (from
 * the current lesson when isQueue is false) and posts the ids to wordmem.php, and LoadMem rebuilds
 * the queued words' mnemonic lists. It then downloads each word's mp3 and each of its sentences'
 * mp3s one at a time, and sets IsDownComplete at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

//=============== 声音: 单词/例句发音(网络) 本地音效 ===============
public class Sound
{
	public static List<int> WordIdQueue = new List<int>();		//待下载的单词
	public static bool IsDownComplete = false;

	//下载单词和例句发音及助记法 isQueue: true 下载WordIdQueue, false 下载当前课程的单词
	public static IEnumerator DownNetAudio(bool isQueue = true)
	{
		if (!isQueue)
		{
			WordIdQueue.Clear();
			foreach (AppData.LessonInfo.TinyWordInfo word in Global.User.CurrentLesson.WordList)
			{
				if (!WordIdQueue.Contains(word.WordId))
					WordIdQueue.Add(word.WordId);
			}
		}
		// Works on a copy, so ids added to WordIdQueue during the download wait for a later run.
		// WordIdQueue itself is not emptied here.
		List<int> queue = new List<int>(WordIdQueue);

		JSONStr pars = new JSONStr();
		pars.Add("act", "load");
		pars.Add("id", Global.User.UserId.ToString());
		pars.Add("pwd", Global.User.PassWord);
		pars.Add("word_ids", string.Join(",", queue));
		WWW www = AppData.POST(Global.Server + "wordmem.php", pars);
		yield return www;
		// An error or an empty reply skips the mnemonics, but the audio downloads still go ahead.
		if (string.IsNullOrEmpty(www.error) && www.text.Trim() != "")
			LoadMem(JSON.Parse(www.text.Trim()), queue);

		string url = Global.VoiceServer + Global.User.VoiceEngine + "/";
		foreach (int wordId in queue)
		{
			AppData.WordInfo word = AppData.GetWordById(wordId);
			if (word == null)
				continue;
			www = new WWW(url + "word/" + wordId + ".mp3");
			yield return www;
			// A failed download leaves the word's earlier clip in place.
			if (string.IsNullOrEmpty(www.error))
				word.WordAudio = www.GetAudioClip();
			foreach (AppData.SenInfo sen in word.SenList)
			{
				www = new WWW(url + "sen/" + sen.SenId + ".mp3");
				yield return www;
				if (string.IsNullOrEmpty(www.error))
					sen.SenAudio = www.GetAudioClip();
			}
		}
		Global.Log("DownNetAudio complete: " + queue.Count);
		// Nothing here sets IsDownComplete back to false.
		IsDownComplete = true;
	}

	//助记法 mem_list: [{id, word_id, word, context, mem_type, user_id, user_name, nickname, used, is_shared}]
	static void LoadMem(JSONNode json, List<int> queue)
	{
		// A nonzero error leaves every word's list untouched.
		if (json["error"].AsInt != 0)
			return;
		// Only queued words are emptied first. A mem_list entry for a word outside the queue is
		// appended to that word's existing list.
		foreach (int wordId in queue)
		{
			AppData.WordInfo word = AppData.GetWordById(wordId);
			if (word != null)
				word.MemList = new List<AppData.Mnemonic>();
		}
		JSONNode list = json["mem_list"];
		for (int i = 0; i < list.Count; i++)
		{
			AppData.WordInfo word = AppData.GetWordById(list[i]["word_id"].AsInt);
			if (word == null)
				continue;
			AppData.Mnemonic mem = new AppData.Mnemonic();
			mem.Id = list[i]["id"].AsInt;
			mem.Word = list[i]["word"].Value;
			mem.Context = list[i]["context"].Value;
			mem.MemType = list[i]["mem_type"].AsInt;
			mem.UserId = list[i]["user_id"].AsInt;
			mem.UserName = list[i]["user_name"].Value;
			mem.NickName = list[i]["nickname"].Value;
			mem.Used = list[i]["used"].AsInt;
			// OldUsed keeps the count as loaded, for comparison with a changed Used.
			mem.OldUsed = mem.Used;
			mem.IsShared = list[i]["is_shared"].AsInt == 1;
			word.MemList.Add(mem);
		}
	}

	//用户启用声音时播放
	public static void Play(AudioSource source)
	{
		if (Global.User.EnableSound == 1 && source.clip != null)
			source.Play();
	}

	public static void Stop(AudioSource source)
	{
		source.Stop();
	}

	//声音长度(秒), 最多max秒
	public static float Length(AudioClip clip, float max)
	{
		// A 3.5-second clip with max 2 gives 2, and a null clip gives 0.
		return clip == null ? 0 : Math.Min(clip.length, max);
	}

	//本地音效 audio/{voice}/{name}
	public static void LoadLocalAudio(AudioSource source, string name)
	{
		source.clip = Resources.Load<AudioClip>("audio/" + Global.User.VoiceEngine + "/" + name);
	}

	//字母发音 audio/{voice}/char/{c}
	public static void LoadChar(AudioSource source, string c)
	{
		source.clip = Resources.Load<AudioClip>("audio/" + Global.User.VoiceEngine + "/char/" + c);
	}

	//音源不在列表中时用第一个
	public static string LoadCorrectVoice(string voice)
	{
		foreach (Global.VoiceInfo info in Global.VoiceList)
		{
			if (info.VoiceName == voice)
				return voice;
		}
		// Throws if VoiceList is empty.
		return Global.VoiceList[0].VoiceName;
	}
}
