using System;

/// A recorded play session: its actions, each RecordedAction encoded, joined by ';'.
[Serializable]
public class SessionVO
{
	public string actions = string.Empty;

	public SessionVO (string actions)
	{
		this.actions = actions;
	}

	public RecordedAction[] GetActions ()
	{
		string[] encoded = actions.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		return Array.ConvertAll(encoded, a => new RecordedAction(a));
	}
}
