/*
 * Keeps a line and an animation for each assistant and event, with defaults the user can override
 * through SetScript. Events wait in a queue with priorities, and GetAct takes the highest one and
 * gives the current assistant's entry for it. GenScriptList must run before SetScript or GetAct,
 * or they find nothing.
 */
using System.Collections.Generic;

//=============== 助教动作和台词 ===============
public class SpriteAct
{
	public class SpriteEvent
	{
		public string Assistant;		//助教
		public string EventName;		//事件
		public string ActionName;		//动画名
		public string Words;			//台词 %nickname% %title%
	}

	//事件 动画 默认台词
	static readonly string[,] SCRIPTS = {
		{ "Welcome", "welcome", "%nickname%，欢迎回来，我们开始背单词吧！" },
		{ "Break1", "break", "%nickname%，你已经一分钟没有操作了，休息一下吧。" },
		{ "Break2", "break", "%nickname%，休息好了就继续吧。" },
		{ "Break3", "break", "%nickname%，又走神了吗？" },
		{ "Break4", "break", "%nickname%，专心才能记得牢哦。" },
		{ "Tired1", "tired", "%nickname%，学了好一会儿了，累不累？" },
		{ "Tired2", "tired", "%nickname%，有点累了就活动一下吧。" },
		{ "Tired3", "tired", "%nickname%，注意休息，劳逸结合。" },
		{ "Tired4", "tired", "%nickname%，看看远处，放松一下眼睛。" },
		{ "TiredShort1", "tired", "%nickname%，错得有点多，放慢一点吧。" },
		{ "TiredShort2", "tired", "%nickname%，别着急，看清楚再回答。" },
		{ "TiredShort3", "tired", "%nickname%，休息一下再继续吧。" },
		{ "StudyHard30", "cheer", "%title%%nickname%，今天已经学习30分钟了，真棒！" },
		{ "StudyHard60", "cheer", "%title%%nickname%，今天已经学习1小时了，了不起！" },
		{ "StudyHard120", "cheer", "%title%%nickname%，今天已经学习2小时了，注意休息哦！" },
		{ "StudyHard500", "cheer", "%nickname%，错误已经很多了，要认真记忆哦。" },
	};

	static List<SpriteEvent> ScriptList = new List<SpriteEvent>();
	static List<KeyValuePair<string, int>> EventQueue = new List<KeyValuePair<string, int>>();

	//为每个助教生成默认台词
	public static void GenScriptList()
	{
		ScriptList.Clear();
		// Four assistants times 16 rows gives 64 entries. Rebuilding drops any text set earlier by
		// SetScript.
		foreach (string assistant in new string[] { Global.ASSISTANT_WANZI, Global.ASSISTANT_FUZI, Global.ASSISTANT_LILY, Global.ASSISTANT_BOBO })
		{
			for (int i = 0; i < SCRIPTS.GetLength(0); i++)
			{
				SpriteEvent se = new SpriteEvent();
				se.Assistant = assistant;
				se.EventName = SCRIPTS[i, 0];
				se.ActionName = SCRIPTS[i, 1];
				se.Words = SCRIPTS[i, 2];
				ScriptList.Add(se);
			}
		}
	}

	public static void SetScript(string assistant, string eventName, string text)
	{
		foreach (SpriteEvent se in ScriptList)
		{
			// Every matching entry is changed. A pair with no entry changes nothing.
			if (se.Assistant == assistant && se.EventName == eventName)
				se.Words = text;
		}
	}

	public static void AddEvent(string eventName, int priority)
	{
		// The same event can be queued more than once.
		EventQueue.Add(new KeyValuePair<string, int>(eventName, priority));
	}

	//取出优先级最高(同级先到先出)的事件, 返回当前助教的动作, 没有事件时返回null
	public static SpriteEvent GetAct()
	{
		if (EventQueue.Count == 0)
			return null;
		int index = 0;
		for (int i = 1; i < EventQueue.Count; i++)
		{
			// A strict comparison keeps the earliest of equal priorities. From (A,1), (B,3),
			// (C,3), B is taken.
			if (EventQueue[i].Value > EventQueue[index].Value)
				index = i;
		}
		string eventName = EventQueue[index].Key;
		// The event is removed even when the current assistant has no entry for it, and then null
		// is returned.
		EventQueue.RemoveAt(index);
		foreach (SpriteEvent se in ScriptList)
		{
			if (se.Assistant == Global.User.Assistant && se.EventName == eventName)
				return se;
		}
		return null;
	}
}
