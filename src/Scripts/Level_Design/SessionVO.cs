using System;

/// A recorded play session: the level's session id and its actions, each RecordedAction encoded, joined by ';'.
[Serializable]
public class SessionVO
{
	public int sessionId;
	public string actions = string.Empty;

	public SessionVO (int sessionId, string actions)
	{
		this.sessionId = sessionId;
		this.actions = actions;
	}

	public RecordedAction[] GetActions ()
	{
		string[] encoded = actions.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		return Array.ConvertAll(encoded, a => new RecordedAction(a));
	}
}
