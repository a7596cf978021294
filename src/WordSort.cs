/*
 * Builds and maintains a static review queue of word ids for one lesson. InitWord must run first:
 * it stores the lesson, shuffles its words (or only its difficult and focus words) into WordQueue,
 * and creates one TmpWordInfo per distinct id. Callers then peek with GetNextWord and report each
 * answer through SetResult. SetResult always removes the front entry and, on a wrong answer,
 * re-inserts the word a few places later and records it as difficult. IsWordRemember and
 * WordNumAfter read how often a word is still queued.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

//////////////////////////////////////////////////////////
//优化高效记忆引擎
//////////////////////////////////////////////////////////
public class WordSort
{
    //当前课程数据
    static AppData.LessonInfo CurrentLesson = new AppData.LessonInfo();
    //记忆引擎id
    static int MemoryEngine = 0;
    /// <summary>
    /// Used by SetResult to pick re-insertion positions; InitWord uses its own local Random
    /// instances.
    /// </summary>
    static System.Random rand = new System.Random();
    /// <summary>
    /// Per-session record for one distinct word id; TmpWrongTimes counts mistakes since the last
    /// InitWord, unlike the lesson's WrongTimes.
    /// </summary>
    public class TmpWordInfo
    {
        //单词Id
        public int WordId;
        public int TmpWrongTimes;
    }
    //临时WordList
    static List<TmpWordInfo> TmpWordList;
    //排序后的单词列队
    static List<int> WordQueue;

    //测试方法
    public string Test(string input)
    {
        return "OK";
    }

    //排序
    public static int InitWord(AppData.LessonInfo lesson, int memoryEngine)
    {
        // Replaces all previous state; the queues from earlier calls are discarded.
        CurrentLesson = lesson;
        MemoryEngine = memoryEngine;
        WordQueue = new List<int>();
        TmpWordList = new List<TmpWordInfo>();
        // No completed words yet means a first pass. Otherwise the full word list is queued, with
        // difficult and focus words put in front.
        if (CurrentLesson.CompleteWordList.Count == 0) {
            //第一次学习
            int lessonLogic = 0;
            // StudyLoop > 0 picks by BoxId (0–3 gives 0, 4–5 gives 1). Otherwise BookType 0 gives
            // 0, and BookType 1 picks by BoxId (2–3 gives 0, 4–5 gives 1). Every other combination
            // keeps 0, the full-word-list path.
            if (CurrentLesson.StudyLoop > 0) {
                // 自选遍数从0开始
                if (CurrentLesson.BoxId == 0 || CurrentLesson.BoxId == 1 || CurrentLesson.BoxId == Global.LSTATUS_WHITE || CurrentLesson.BoxId == Global.LSTATUS_YELLOW) {
                    lessonLogic = 0;
                } else if (CurrentLesson.BoxId == Global.LSTATUS_GREEN || CurrentLesson.BoxId == Global.LSTATUS_BLUE) {
                    lessonLogic = 1;
                }
            } else {
                // 闯关
                if (CurrentLesson.BookType == Global.BOOKTYPE_FOLLOW) {
                    // 基础
                    lessonLogic = 0;
                } else if (CurrentLesson.BookType == Global.BOOKTYPE_QUICK) {
                    // 扩展
                    if (CurrentLesson.BoxId == Global.LSTATUS_WHITE || CurrentLesson.BoxId == Global.LSTATUS_YELLOW) {
                        // 0遍学习
                        lessonLogic = 0;
                    } else if (CurrentLesson.BoxId == Global.LSTATUS_GREEN || CurrentLesson.BoxId == Global.LSTATUS_BLUE) {
                        // 5遍学习
                        lessonLogic = 1;
                    }
                }
            }
            if (lessonLogic == 1) {
                // 0/x遍新词+xx测试
                // 为了避免可能出现相邻的情况，在这里进行一个洗牌算法(打乱顺序)
                System.Random rand = new System.Random();
                // Difficult words come first, then focus words; an id in both lists appears twice.
                List<int> priorityIds = new List<int>();
                foreach (int wid in CurrentLesson.DifficultVocabulary) {
                    priorityIds.Add(wid);
                }
                foreach (int wid in CurrentLesson.FocusList) {
                    priorityIds.Add(wid);
                }
                List<int> order = new List<int>();
                int count = priorityIds.Count;
                // Builds a random permutation of indices by redrawing until an unused index comes
                // up. For count 3, the draws 2, 2 (redrawn), 0, 1 give the order 2, 0, 1. Redraws
                // grow as the list fills, so the cost rises quickly with count.
                for (int i = 0; i < count; i++) {
                    int pick = rand.Next(count);
                    while (order.IndexOf(pick) != -1) {
                        pick = rand.Next(count);    
                    }
                    order.Add(pick);
                }
                foreach (int i in order) {
                    TmpWordInfo wordInfo = new TmpWordInfo();
                    wordInfo.WordId = priorityIds[i];
                    // Only one TmpWordInfo is kept per id, even when the id is queued twice.
                    if (GetWordInfo(wordInfo.WordId) == null) {
                        TmpWordList.Add(wordInfo);
                    }
                    WordQueue.Add(priorityIds[i]);
                }
            } else {
                // 0遍词汇测试
                // 1遍学习模式；||1遍5次测试模式
                /// 以及,0遍新词学习+xx测试，是没有困词的
                // 为了避免可能出现相邻的情况，在这里进行一个洗牌算法(打乱顺序)
                System.Random rand = new System.Random();
                List<int> order = new List<int>();
                // Queues every word of the lesson once, in shuffled order.
                int count = CurrentLesson.WordList.Count;
                for (int i = 0; i < count; i++) {
                    int pick = rand.Next(count);
                    while ( order.IndexOf(pick) != -1) {
                        pick = rand.Next(count);
                    }
                    order.Add(pick);
                }
                // 创建队列表
                foreach (int i in order) {
                    TmpWordInfo wordInfo = new TmpWordInfo();
                    wordInfo.WordId = CurrentLesson.WordList[i].WordId;
                    if (GetWordInfo(wordInfo.WordId) == null) {
                        TmpWordList.Add(wordInfo);
                    }
                    WordQueue.Add(CurrentLesson.WordList[i].WordId);
                }
            }
        } else {
            //第二次学习:记忆引擎
            // 为了避免可能出现相邻的情况，在这里进行一个洗牌算法
            
            //增量
            System.Random rand = new System.Random();
            List<int> order = new List<int>();
            int count = CurrentLesson.WordList.Count;
            for (int i = 0; i < count; i++) {
                int pick = rand.Next(count);
                while (order.IndexOf(pick) != -1) {
                    pick = rand.Next(count);
                }
                order.Add(pick);
            }
            // 词队列表
            foreach (int i in order) { 
                TmpWordInfo wordInfo = new TmpWordInfo();
                wordInfo.WordId = CurrentLesson.WordList[i].WordId;
                if (GetWordInfo(wordInfo.WordId) == null) {
                    TmpWordList.Add(wordInfo);
                }
                WordQueue.Add(CurrentLesson.WordList[i].WordId);
            }
            // 开头插入重点词
            rand = new System.Random();
            {
                // Second pass: difficult and focus ids, shuffled, are each pushed to the front, so
                // the last one drawn ends up first.
                List<int> priorityIds = new List<int>();
                foreach (int wid in CurrentLesson.DifficultVocabulary) {
                    priorityIds.Add(wid);
                }
                foreach (int wid in CurrentLesson.FocusList) {
                    priorityIds.Add(wid);
                }
                order = new List<int>();
                count = priorityIds.Count;
                for (int i = 0; i < count; i++) {
                    int pick = rand.Next(count);
                    while (order.IndexOf(pick) != -1) {
                        pick = rand.Next(count);
                    }
                    order.Add(pick);
                }
                foreach (int i in order) {
                    if (WordQueue.Count == 1) {
                        WordQueue.Insert(0, priorityIds[i]);
                    } else if (WordQueue[0] != priorityIds[i]) {
                        WordQueue.Insert(0, priorityIds[i]);
                    } else {
                        WordQueue.Insert(2, priorityIds[i]);
                    }
                }
            }
        }
        return 0;
    }

    public static List<int> GetQueue()
    {
        return WordQueue;
    }

    /// <summary>
    /// Returns the front id without removing it, or 0 when the queue is empty; only SetResult
    /// advances the queue.
    /// </summary>
    public static int GetNextWord()
    {
        while (WordQueue.Count != 0) {
            int wordId = _GetNextWord();
            if (wordId != 0) {
                return wordId;
            }
        }
        return 0;
    }
    // 获取下一个单词
    public static int _GetNextWord()
    {
        return WordQueue[0];
    }
    // 获取单词后续队列的数量
    public static int WordNumAfter(int wordId)
    {
        // Counts occurrences, including the current front entry.
        int count = 0;
        for(int i = 0; i < WordQueue.Count; i++) {
            if (WordQueue[i] == wordId) { count++; }
        }
        return count;
    }
    // 获取队列中某个词
    public static TmpWordInfo GetWordInfo(int wordId)
    {
        for (int i = 0; i < TmpWordList.Count; i++) {
            if (TmpWordList[i].WordId == wordId) {
                return TmpWordList[i];
            }
        }
        return null;
    }
    //录入结果
    public static int SetResult(int inputwordid, bool wordRight)
    {
        // Returns -1 when nothing is queued. Otherwise the front is removed at the end, whatever
        // the answer.
        if (WordQueue.Count == 0) {
            return -1;
        }

        if (wordRight) {
            foreach (AppData.LessonInfo.TinyWordInfo wordInfo in CurrentLesson.WordList) {
                if (wordInfo.WordId == inputwordid) {
                    wordInfo.RightTimes++;
                }
            }
        } else {
            foreach (AppData.LessonInfo.TinyWordInfo wordInfo in CurrentLesson.WordList) {
                if (wordInfo.WordId == inputwordid) {
                    wordInfo.WrongTimes++;
                    TmpWordInfo tmpWordInfo = GetWordInfo(inputwordid);
                    tmpWordInfo.TmpWrongTimes += 1;
                    // Next's upper bound is exclusive, so pos is 2, 3 or 4. Insertion happens
                    // before the front is removed, so the word comes back after 1 to 3 other
                    // words: [A, B, C, D] with A wrong and pos 2 becomes [B, A, C, D].
                    int insertPos = rand.Next(2, 5);
                    // On the first mistake in this session, if this front entry is the word's last
                    // occurrence, the word also gets a copy at the end, so it returns twice.
                    if (tmpWordInfo.TmpWrongTimes == 1) {
                        //第一次做错，如果队列是只有它剩余一个，则补两个队列。
                        if( WordNumAfter(wordInfo.WordId) == 1) {
                            InsertTheWord(inputwordid, insertPos);
                            WordQueue.Add(inputwordid);
                        } else {
                            InsertTheWord(inputwordid, insertPos);    
                        }
                    } else {
                        InsertTheWord(inputwordid, insertPos);
                    }
                    // A word's first lesson-wide mistake adds it to DifficultVocabulary unless it
                    // is already listed, so later InitWord calls queue it up front.
                    if (wordInfo.WrongTimes == 1) {
                        int isExist = 0;
                        foreach (int wid in CurrentLesson.DifficultVocabulary) {
                            if (wid == inputwordid) {
                                isExist = 1;
                            }
                        }
                        if (isExist == 0) {
                            CurrentLesson.DifficultVocabulary.Add(inputwordid);
                        }
                    }
                }
            }
        }
        WordQueue.RemoveAt(0);

        return 0;
    }
    // 插入队列
	private static int InsertTheWord(int wordId, int pos)
    {
        // Positions past the end append instead of throwing.
        if (pos >= WordQueue.Count) {
            WordQueue.Add(wordId);
        } else {
            WordQueue.Insert(pos, wordId);
        }
        return 0;
    }
    /// <summary>
    /// //判断该词在排序列表中是否已经记住
    /// </summary>
    /// <param name="wordId"></param>
    /// <returns></returns>
    public static bool IsWordRemember(int wordId)
    {
        // A word counts as remembered once no copy of it is left in the queue.
        for (int i = 0; i < WordQueue.Count; i++) {
            if (WordQueue[i] == wordId) {
                return false;
            }
        }
        return true;
    }
}
