using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws indices at random with odds by weight; an index never comes twice in a row while another
/// has a weight.
/// </summary>
public class WeightedShuffledIndex
{
	List<float> m_weights = new List<float>();
	int m_last = -1;

	public void SetWeights<T>(IList<T> items, System.Func<T, float> weight)
	{
		m_weights.Clear();
		foreach (T item in items)
			m_weights.Add(weight(item));
		m_last = -1;
	}

	public int Next()
	{
		int skip = TotalWeight(m_last) > 0f ? m_last : -1;
		float pick = Random.Range(0f, TotalWeight(skip));
		for (int i = 0; i < m_weights.Count; i++)
		{
			if (i == skip || m_weights[i] <= 0f)
				continue;
			m_last = i;
			pick -= m_weights[i];
			if (pick < 0f)
				break;
		}
		return m_last;
	}

	float TotalWeight(int skip)
	{
		float total = 0f;
		for (int i = 0; i < m_weights.Count; i++)
			if (i != skip && m_weights[i] > 0f)
				total += m_weights[i];
		return total;
	}
}
