/*
 * Wraps Firebase Realtime Database access for a Unity scene. Awake starts an email sign-in, and
 * Start sets the editor connection settings and caches the root reference in mDatabaseRef, which
 * every method here then builds paths from. The Read and Get coroutines start an async read, poll
 * a flag until the continuation clears it, then hand the snapshot, or null on failure, to a
 * GameGlobals.resultout callback. The Input and Save methods write single values under a school /
 * class / book code / chapter / member id path without waiting. The OnClick methods and
 * writeNewUser write fixed sample data under the users, scores and top5scores nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using Firebase.Unity.Editor;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FirebaseRecordStore : MonoBehaviour {
	/// <summary>
	/// Set only by Start; methods that check for null call Start themselves before building a path.
	/// </summary>
	public DatabaseReference mDatabaseRef;
	public FirebaseAuth auth;
	private void Awake()
	{
		auth = FirebaseAuth.DefaultInstance;
		// The sign-in runs asynchronously, so Start and the first reads can run before it has
		// finished.
		auth.SignInWithEmailAndPasswordAsync("user@mail.example", "USER_PASSWORD").ContinueWith(task =>
		{
			// Only a task that completed without being cancelled or faulted counts as a successful
			// login; the result is only logged.
			if (task.IsCompleted && !task.IsCanceled && !task.IsFaulted)
				Debug.Log("로그인 성공");
			else
				Debug.Log("로그인 실패");
		});
	}
	// Start is called before the first frame update
	void Start()
	{
		// The editor settings are applied before RootReference is taken at the end of this method,
		// so the cached reference comes from a configured app.
		FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://records-db.example/");

		// P12 FILE NAME ASSIGNMENT

		FirebaseApp.DefaultInstance.SetEditorP12FileName("service-account.p12");
		FirebaseApp.DefaultInstance.SetEditorServiceAccountEmail("service-account@records-db.example");

		// P12 PASSWORD

		FirebaseApp.DefaultInstance.SetEditorP12Password("P12_PASSWORD");


		mDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference;

	}
	/// <summary>
	/// Reads the whole node at SchooTopID/SClassName. Unlike ReadSClassChaper, it uses mDatabaseRef
	/// without a null check, so Start must already have run.
	/// </summary>
	public IEnumerator ReadSClassBook(string SchooTopID, string SClassName, GameGlobals.resultout outfunc)
	{
		bool isprocessing = true;
		DataSnapshot outsn = null;
		mDatabaseRef.Child(SchooTopID).Child(SClassName).GetValueAsync().ContinueWith(task =>
		{
			if (!task.IsFaulted && task.IsCompleted)
			{
				outsn = task.Result;

				isprocessing = false;
			}
			// Cleared on every outcome so the wait loop below always ends; on a faulted read,
			// outsn stays null and the callback receives null.
			isprocessing = false;
		});

		// The flag is checked every 0.2 s, so a read that takes 0.5 s is noticed on the check at
		// about 0.6 s, and the callback runs then.
		while (isprocessing)
		{
			yield return new WaitForSeconds(0.2f);
		}
		// Runs on the coroutine, that is on Unity's main thread, not on the task continuation.
		outfunc(outsn);

	}
	/// <summary>
	/// Reads SchooTopID/SClassName/Bookcode/ChapterName.
	/// </summary>
	public IEnumerator ReadSClassChaper(string SchooTopID, string SClassName, double Bookcode, string ChapterName, GameGlobals.resultout outfunc)
	{
		// For a Bookcode of 0 or an empty ChapterName, the coroutine ends here and outfunc is
		// never called, so callers must not wait on it in those cases.
		if (Bookcode == 0)
			yield break;
		if (ChapterName.Equals(""))
			yield break;

		bool isprocessing = true;
		DataSnapshot outsn = null;
		if (mDatabaseRef == null)
			Start();
		// Bookcode.ToString() gives the key, so 1818 becomes the child "1818".
		mDatabaseRef.Child(SchooTopID).Child(SClassName).Child(Bookcode.ToString()).Child(ChapterName)
			.GetValueAsync().ContinueWith(task =>
			{
				if (!task.IsFaulted && task.IsCompleted)
				{
					outsn = task.Result;
					isprocessing = false;
				}
				isprocessing = false;
			});

		while (isprocessing)
		{
			yield return new WaitForSeconds(0.2f);
		}
		outfunc(outsn);
	}
	/// <summary>
	/// Reads only the "sans" child of the SchooTopID/RoomName node.
	/// </summary>
	public IEnumerator ReadRoom(string SchooTopID, string RoomName, GameGlobals.resultout outfunc)
	{
		bool isprocessing = true;
		DataSnapshot outsn = null;
		mDatabaseRef.Child(SchooTopID).Child(RoomName).Child("sans").GetValueAsync().ContinueWith(task =>
		{
			if (!task.IsFaulted && task.IsCompleted)
			{
				outsn = task.Result;

				isprocessing = false;
			}
			isprocessing = false;
		});

		while (isprocessing)
		{
			yield return new WaitForSeconds(0.2f);
		}
		outfunc(outsn);

	}
	/// <summary>
	/// Reads the entire SchooTopID node, including every class and room beneath it.
	/// </summary>
	public IEnumerator ReadRoomList(string SchooTopID, GameGlobals.resultout outfunc)
	{
		bool isprocessing = true;
		DataSnapshot outsn = null;
		mDatabaseRef.Child(SchooTopID).GetValueAsync().ContinueWith(task =>
		{
			if (!task.IsFaulted && task.IsCompleted)
			{
				outsn = task.Result;

				isprocessing = false;
			}
			isprocessing = false;
		});

		while (isprocessing)
		{
			yield return new WaitForSeconds(0.2f);
		}
		outfunc(outsn);
	}
	/// <summary>
	/// Reads the root "ver" node, and polls every 0.1 s instead of 0.2 s.
	/// </summary>
	public IEnumerator Getversion(GameGlobals.resultout outfunc)
	{
		bool isprocessing = true;
		DataSnapshot outsn = null;
		if (mDatabaseRef == null)
			Start();
		mDatabaseRef.Child("ver").GetValueAsync().ContinueWith(task =>
		{
			if (!task.IsFaulted && task.IsCompleted)
			{
				outsn = task.Result;

				isprocessing = false;
			}
			isprocessing = false;
		});

		while (isprocessing)
		{
			yield return new WaitForSeconds(0.1f);
		}
		outfunc(outsn);
	}
	/// <summary>
	/// Runs four independent sample writes; none waits for the one before it, so they can finish in
	/// any order.
	/// </summary>
	public void OnClickSave()
	{
		mDatabaseRef.Child("users").Child("testUserId").Child("username").SetValueAsync("testUserName").ContinueWith(task =>
		{
			Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
		});
		OnClickPush();
		writeNewUser("su1", "혼길동", "test@mail.example");
		OnClickUpdateChildren();
	}
	/// <summary>
	/// Uses the current GameGlobals school, class and member id to build the path.
	/// </summary>
	public void SaveNameIndex_result(double nbookcode, String chaptername, int per, int repeatcnt, double score)
	{
		if (mDatabaseRef == null)
			Start();
		// The three fields are written by separate calls, so a reader can briefly see per updated
		// while repeatcnt and score still hold old values.
		mDatabaseRef.Child(GameGlobals.SchooTopID).Child(GameGlobals.SClass).Child(nbookcode.ToString()).Child(chaptername).Child(GameGlobals.mem_id).Child("per").SetValueAsync(per).ContinueWith(
			task =>
			{
				Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
		mDatabaseRef.Child(GameGlobals.SchooTopID).Child(GameGlobals.SClass).Child(nbookcode.ToString()).Child(chaptername).Child(GameGlobals.mem_id).Child("repeatcnt").SetValueAsync(repeatcnt).ContinueWith(
			task =>
			{
				Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
		mDatabaseRef.Child(GameGlobals.SchooTopID).Child(GameGlobals.SClass).Child(nbookcode.ToString()).Child(chaptername).Child(GameGlobals.mem_id).Child("score").SetValueAsync(score).ContinueWith(
			task =>
			{
				Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
	}
	public IEnumerator ReadResult_chapter(double nbookcode, string Classname, GameGlobals.resultout outfunc)
	{
		// Each call keeps its own snapshot, so overlapping calls do not overwrite each other's.
		DataSnapshot outsn = null;
		bool isprocessing = true;
		mDatabaseRef.Child(GameGlobals.SchooTopID).Child(Classname).Child(nbookcode.ToString()).GetValueAsync().ContinueWith(task =>
		{
			if (!(task.IsFaulted) && task.IsCompleted)
			{
				outsn = task.Result;
				isprocessing = false;
			}
			isprocessing = false;
		});
		while (isprocessing)
		{
			yield return new WaitForSeconds(0.2f);
		}
		outfunc(outsn);

	}
	/// <summary>
	/// Stores one answer string at .../mem_id/sans/Qnum. Setting the same Qnum again replaces the
	/// earlier answer.
	/// </summary>
	public void InputSans(string SchooTopID, string SClassName, double bookcode, string ChapterName, string mem_id, int Qnum, string sans)
	{
		if (mDatabaseRef == null)
			Start();
		mDatabaseRef.Child(SchooTopID).Child(SClassName).Child(bookcode.ToString()).Child(ChapterName).Child(mem_id).Child("sans").Child(Qnum.ToString()).SetValueAsync(sans).ContinueWith(
			task =>
			{
				Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
	}
	/// <summary>
	/// Writes to the same sans/Qnum path as InputSans, with the same arguments.
	/// </summary>
	public void Sans(string SchooTopID, string SClassName, double bookcode, string ChapterName, string mem_id, int Qnum, string sans)
	{
		if (mDatabaseRef == null)
			Start();
		mDatabaseRef.Child(SchooTopID).Child(SClassName).Child(bookcode.ToString()).Child(ChapterName).Child(mem_id).Child("sans").Child(Qnum.ToString()).SetValueAsync(sans).ContinueWith(
			task =>
			{
				Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
	}
	/// <summary>
	/// Replaces the member's "score" value, which is the same field that SaveNameIndex_result
	/// writes with a double.
	/// </summary>
	public void InputScore(string SchooTopID, string SClassName, double bookcode, string ChapterName, string mem_id, int score)
	{
		if (mDatabaseRef == null)
			Start();
		mDatabaseRef.Child(SchooTopID).Child(SClassName).Child(bookcode.ToString()).Child(ChapterName).Child(mem_id).Child("score").SetValueAsync(score).ContinueWith(
			task =>
			{
				Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
	}
	/// <summary>
	/// Stores the double getpt in the member's "getpt" child.
	/// </summary>
	public void InputGetPoint(string SchooTopID, string SClassName, double bookcode, string ChapterName, string mem_id, double getpt)
	{
		if (mDatabaseRef == null)
			Start();
		mDatabaseRef.Child(SchooTopID).Child(SClassName).Child(bookcode.ToString()).Child(ChapterName).Child(mem_id).Child("getpt").SetValueAsync(getpt).ContinueWith(
			task =>
			{
				Debug.Log(String.Format("OnClickSave::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
	}
	public void RegBroom(string SchooTopID, string RoomName, string mem_id, int score, string sans)
	{
	}
	/// <summary>
	/// JsonUtility writes the public fields of User as a JSON object with username and email.
	/// SetRawJsonValueAsync then replaces the whole users/userId node with that object.
	/// </summary>
	private void writeNewUser(string userId, string name, string email)
	{
		User user = new User(name, email);
		string json = JsonUtility.ToJson(user);
		mDatabaseRef.Child("users").Child(userId).SetRawJsonValueAsync(json);
	}
	public void KeyUpdate(Dictionary<string, System.Object> childUpdates, GameGlobals.ResultBool callback)

	{
		// Get the root reference location of the database.
		DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
		// The callback runs on a worker thread. It gets true only when the update succeeded.
		reference.UpdateChildrenAsync(childUpdates).ContinueWith(task =>
		{
			callback(task.IsCompleted && !task.IsCanceled && !task.IsFaulted);
			Debug.Log(String.Format("OnClickUpdateChildren::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
		});
	}
	/// <summary>
	/// Both paths are sent in one UpdateChildrenAsync call, so only the username and score children
	/// change, and other children of the user stay as they are.
	/// </summary>
	public void OnClickUpdateChildren()
	{
		DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
		string key = "testUserId";
		Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
		childUpdates["/users/" + key + "/username"] = "editedTestUserName";
		childUpdates["/users/" + key + "/score"] = 100;
		reference.UpdateChildrenAsync(childUpdates).ContinueWith(task =>
			{
				Debug.Log(String.Format("OnClickUpdateChildren::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
	}
	/// <summary>
	/// Runs a transaction that keeps at most five score entries in the top5scores node.
	/// </summary>
	public void OnClickMaxScores()
	{
		// The integer overload of Random.Range excludes its upper bound, so score is between 0 and
		// 99.
		int score = UnityEngine.Random.Range(0, 100);
		string email = "testEmail";
		DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
		reference.Child("top5scores")
			.RunTransaction(mutableData =>
			{
				// The database client can run this function more than once with fresh data, so it
				// builds its result only from mutableData.
				List<object> scores = mutableData.Value as List<object>;

				if (scores == null)
				{
					scores = new List<object>();
				}
				else if (mutableData.ChildrenCount >= 5)
				{
					// Example: with stored scores 10, 20, 30, 40 and 50 and a new score of 25, the
					// minimum is 10, so 10 is removed and 25 is added.
					long minScore = long.MaxValue;
					object minVal = null;
					foreach (var child in scores)
					{
						// Entries that are not dictionaries are skipped. If no entry is a
						// dictionary, minScore stays at long.MaxValue and the transaction aborts.
						if (!(child is Dictionary<string, object>))
							continue;
						long childScore = (long)((Dictionary<string, object>)child)["score"];
						if (childScore < minScore)
						{
							minScore = childScore;
							minVal = child;
						}
					}

					// A new score of 5 against a lowest stored score of 10 aborts, and the list is
					// left as it is.
					if (minScore > score)
						return TransactionResult.Abort(); // no need to save new score since it is lower than old score
					scores.Remove(minVal); // remove the low score now to save memory
				}
				var newScoreMap = new Dictionary<string, object>();
				newScoreMap.Add("score", score);
				newScoreMap.Add("email", email);
				scores.Add(newScoreMap);
				mutableData.Value = scores;
				// report success with the updated data
				return TransactionResult.Success(mutableData);

			}).ContinueWith(task =>
			{
				Debug.Log(String.Format("OnClickMaxScores::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
			});
	}
	/// <summary>
	/// Push().Key only creates a new unique key on the client. The single multi-path update below
	/// then writes the score under scores and under user-scores, and stores the key in the user's
	/// scoreKey, so all three refer to the same entry.
	/// </summary>
	public void OnClickPush()
	{
		DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;
		string key = reference.Child("scores").Push().Key;
		int score = 100;
		string userId = "testUserId";
		Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
		childUpdates["/scores/" + key] = score;
		childUpdates["/user-scores/" + userId + "/" + key] = score;
		childUpdates["/users/" + userId + "/scoreKey"] = key;
		reference.UpdateChildrenAsync(childUpdates).ContinueWith(task =>
		{
			Debug.Log(String.Format("OnClickPush::IsCompleted:{0} IsCanceled:{1} IsFaulted:{2}", task.IsCompleted, task.IsCanceled, task.IsFaulted));
		});
	}
	/// <summary>
	/// Requests the five highest values under scores, since OrderByValue sorts ascending and
	/// LimitToLast keeps the end of that order.
	/// </summary>
	public void OnClickOrderBy()
	{
		DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference("scores");
		reference.OrderByValue().LimitToLast(5).GetValueAsync().ContinueWith(task =>
		{
			if (!(task.IsFaulted) && task.IsCompleted)
			{
				DataSnapshot snapshot = task.Result;
			}
		});
	}
}
/// <summary>
/// Holds one member's result, with a member id, a score and sans, which defaults to an empty string
/// when it is not given.
/// </summary>
public class broom
{
	public string mem_id;
	public int score;
	public string sans;
	public broom(string mem_id, int score, string sans = "")
	{
		this.mem_id = mem_id;
		this.score = score;
		this.sans = sans;
	}
}
/// <summary>
/// Serialized by writeNewUser through JsonUtility, which writes the public fields username and
/// email.
/// </summary>
public class User
{
	public string username;
	public string email;

	public User()
	{
	}

	public User(string username, string email)
	{
		this.username = username;
		this.email = email;
	}
}
