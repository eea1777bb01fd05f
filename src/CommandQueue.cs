/*
 * Keeps a bounded first-in, first-out list of commands, each a QueuedCommand subclass tagged with
 * a QueuedCommandType. The public Queue* methods wrap a value in the matching subclass and pass it
 * to QueueCommand, which drops the oldest entry once the depth limit is reached. Consumers read
 * the front with PeekAtCommandType and take it with GetCommand, and ability commands can also be
 * looked up or removed by id.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommandQueue
{
	/// <summary>
	/// None is the first member, so m_cmdType holds it until a subclass constructor sets a type,
	/// and PeekAtCommandType returns it for an empty queue.
	/// </summary>
	public enum QueuedCommandType
	{
		None,
		Ability,
		Move,
		Target,
	}
	
	public class QueuedCommand
	{
		/// <summary>
		/// The tag is public and settable, so it may not match the object's real subclass; the
		/// ability lookups therefore also check the cast.
		/// </summary>
		public QueuedCommandType m_cmdType;
		
		#region Properties
		
		public QueuedCommandType CommandType
		{
			get { return m_cmdType; }
			set { m_cmdType = value; }
		}
		
		#endregion
	}
	
	public class QueuedMoveCommand : QueuedCommand
	{
		protected Vector3 m_vLocation = Vector3.zero;
		
		public QueuedMoveCommand()
		{
			m_cmdType = QueuedCommandType.Move;
		}	
		
		public QueuedMoveCommand(Vector3 a_vLocation)
		:base()
		{
			m_cmdType = QueuedCommandType.Move;
			m_vLocation = a_vLocation;
		}
		
		private Vector3 Location
		{
			get { return m_vLocation; }
			set { m_vLocation = value; }
		}
	}
	
	public class QueuedAbilityCommand : QueuedCommand
	{
		protected int m_abilityId = 0;
		
		public QueuedAbilityCommand()
		{
			m_cmdType = QueuedCommandType.Ability;
		}
		
		public QueuedAbilityCommand(int a_abilityId)
		:base()
		{
			m_cmdType = QueuedCommandType.Ability;
			m_abilityId = a_abilityId;
		}
		
		public int AbilityId
		{
			get { return m_abilityId; }
			set { m_abilityId = value; }
		}
	}
	
	public class QueuedTargetCommand : QueuedCommand
	{
		protected GameObject m_targetObject = null;
		
		public QueuedTargetCommand()
		{
			m_cmdType = QueuedCommandType.Target;
		}
		
		public QueuedTargetCommand(GameObject a_targetObject)
		:base()
		{
			m_cmdType = QueuedCommandType.Target;
			m_targetObject = a_targetObject;
		}
	}
	
	#region Variables
	
	private LinkedList<QueuedCommand> m_commandQueue = new LinkedList<QueuedCommand>();
	
	#endregion
	
	#region Constructors	
	#endregion
	#region Properties
	
	/// <summary>
	/// Returns the internal list itself, so changes made through it change the queue.
	/// </summary>
	public LinkedList<QueuedCommand> CurrentQueue
	{
		get { return m_commandQueue; }
	}
	
	#endregion
	#region Methods

	protected void QueueCommand(QueuedCommand a_command)
	{
		// At the limit the oldest entry goes first: with a depth of 3 and A, B, C queued, queuing
		// D leaves B, C, D.
		if(m_commandQueue.Count >= Constants.COMMAND_QUEUE_DEPTH)
		{
			m_commandQueue.RemoveFirst();
		}
		m_commandQueue.AddLast(a_command);
	}
	
	public void ClearQueue()
	{
		m_commandQueue.Clear();
	}
	
	public bool HasCommands()
	{
		return m_commandQueue.Count > 0;
	}
	
	public bool IsAbilityQueued(int a_abilityId)
	{
		if(HasCommands() == false)
			return false;
		
		foreach(QueuedCommand cmd in m_commandQueue)
		{
			if(cmd.CommandType == QueuedCommandType.Ability)
			{				
				QueuedAbilityCommand abilityCommand = cmd as QueuedAbilityCommand;
				if(abilityCommand != null && abilityCommand.AbilityId == a_abilityId)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public void QueueAbilityCommand(int a_abilityId)
	{
		QueuedAbilityCommand queuedCmd = new QueuedAbilityCommand(a_abilityId);
		QueueCommand(queuedCmd);
	}
	
	public void QueueTargetCommand(GameObject a_targetObject)
	{
		QueuedTargetCommand queuedCmd = new QueuedTargetCommand(a_targetObject);
		QueueCommand(queuedCmd);
	}
	
	public QueuedCommand GetCommand()
	{
		if(HasCommands() == false)
			return null;
		
		// Takes from the front, so commands come out in the order they were queued; an empty queue
		// gives null.
		QueuedCommand result = m_commandQueue.First.Value;
		m_commandQueue.RemoveFirst();
		
		return result;
	}
	
	public QueuedCommandType PeekAtCommandType()
	{
		if(HasCommands())
		{
			QueuedCommand cmd = m_commandQueue.First.Value;
			if(cmd != null)
			{
				return cmd.CommandType;
			}
		}
		
		return QueuedCommandType.None;
	}
	
	public void RemoveCommandFromQueue(QueuedCommand a_command)
	{
		// Remove matches by reference, since QueuedCommand does not override Equals, and only the
		// first occurrence is removed.
		if(m_commandQueue.Contains(a_command))
		{
			m_commandQueue.Remove(a_command);
		}
	}
	
	public void RemoveAbilityFromQueue(int a_abilityId)
	{
		if(HasCommands() == false)
			return;
		
		QueuedCommand commandToRemove = null;
		
		// Only the earliest matching ability command is found, and later duplicates stay queued;
		// removal waits until after the loop because changing the list inside foreach would throw.
		foreach(QueuedCommand cmd in m_commandQueue)
		{
			if(cmd.CommandType == QueuedCommandType.Ability)
			{				
				QueuedAbilityCommand abilityCommand = cmd as QueuedAbilityCommand;
				if(abilityCommand != null && abilityCommand.AbilityId == a_abilityId)
				{
					commandToRemove = cmd;
					break;
				}
			}
		}
		
		if(commandToRemove != null)
		{
			RemoveCommandFromQueue(commandToRemove);
		}
	}
	
	#endregion
}
