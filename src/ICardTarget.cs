/*
 * Receives card targeting, untargeting and use.
 */
using UnityEngine;

public interface ICardTarget {
	void SetCardTarget( CardBaseUsage usage );
	void ClearCardTarget( CardBaseUsage usage );
	void UseCardOn( CardBaseUsage usage );
}
