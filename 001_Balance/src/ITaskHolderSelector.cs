/*
 * Filters or reorders a sequence of task holders into the holders it selects.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ITaskHolderSelector
{
	IEnumerable<ITaskHolder> GetTaskHolders(IEnumerable<ITaskHolder> taskHolders);
}
