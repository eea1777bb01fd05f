using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Platform.Logging;

namespace Platform.Leaderboards
{
	public class LeaderboardBackupFile
	{
		/// <summary>
		/// The limit counts the bytes already in the file plus the new batch. At or above it, the
		/// whole batch is dropped and nothing is partly written.
		/// </summary>
		const long MAX_FILE_SIZE = 1024*1024; // 1MB
		const string BACKUP_FILENAME = "BackupLeaderboard";

		/// <summary>
		/// Gets the path to the score file.
		/// </summary>
		private static string BackupFilePath
		{
			get{ return Path.Combine(Application.persistentDataPath, BACKUP_FILENAME); }
		}

		/// <summary>
		/// Save the specified list of scores to disk.
		/// </summary>
		/// <param name="a_scores">List of scores to save.</param>
		public bool Save(List<ScoreData> a_scores)
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < a_scores.Count; ++i)
			{
				builder.AppendLine(a_scores[i].ToString());
			}

			string backupFile = BackupFilePath;
			string scoresStr = builder.ToString();
			// For example, 1,048,000 bytes on disk plus a 600-byte batch gives 1,048,600, which is
			// at least 1,048,576, so nothing is appended.
			long totalFileSize = Encoding.UTF8.GetByteCount(scoresStr) + (File.Exists(backupFile) ? new FileInfo(backupFile).Length : 0);
			if (ValidateSize(totalFileSize))
			{
				try
				{
					// Appending lets scores saved by several calls build up in one file until Load
					// reads and deletes it.
					File.AppendAllText(backupFile, scoresStr, Encoding.UTF8);
				}
				catch(IOException ex)
				{
					Logger.LogWarning("Leaderboards", ex);
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Load and return a list of scores from disk.
		/// </summary>
		public List<ScoreData> Load()
		{
			string path = BackupFilePath;
			if (File.Exists(path))
			{
				try
				{
					// Open the file for reading, then return the file as a list of scores.
					using (StreamReader reader = File.OpenText(path))
					{
						// Lines are an array of strings.
						List<ScoreData> scores = new List<ScoreData>();
						string lineStr = reader.ReadLine();
						while(lineStr != null)
						{
							// Lines that FromString turns into null are skipped, so one bad line
							// does not stop the rest from loading.
							ScoreData score = ScoreData.FromString(lineStr);
							if (score != null)
							{
								scores.Add(score);
							}

							// Repeat until EOF.
							lineStr = reader.ReadLine();
						}

						// The file is deleted only after a full read, so the same scores are not
						// queued again at the next start. If an IOException is thrown, the file
						// stays on disk.
						reader.Close();

						// Delete the file now that the scores have been loaded.
						File.Delete(path);

						// Return the scores.
						return scores;
					}
				}
				catch(IOException ex)
				{
					Logger.LogWarning("Leaderboards", ex);
				}
			}

			// Failed to read any scores, we don't need to delete the file.
			return null;
		}

		private bool ValidateSize(long a_size)
		{
			if (a_size >= MAX_FILE_SIZE)
			{
				Logger.LogWarning("Leaderboards", string.Format("Scores ignored: Size of scores ({0}) exceeds max file size ({1})", a_size, MAX_FILE_SIZE));
				return false;
			}

			return true;
		}
	}
}
