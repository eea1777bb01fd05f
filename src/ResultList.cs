using System.Collections.Generic;

/// <summary>
/// Collects the results whose conditions passed (Result.AddToResultList); which one wins is
/// decided afterwards by priority.
/// </summary>
public class ResultList
{
	protected List<Result> m_results = new List<Result>();

	public void AddResult(Result a_result)
	{
		if (a_result != null)
		{
			m_results.Add(a_result);
		}
	}
}
