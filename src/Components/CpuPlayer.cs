/*
 * Drives a computer-controlled player around a looped list of waypoints. Each Update first steers
 * toward a stored target heading, then lets the base Player move it, then moves on to the next
 * waypoint once inside a small square around the current one and picks a slightly jittered new
 * heading. Update indexes the pathway on every call, so SetPathway or AlterPathway must run before
 * the first Update. Turning here costs more speed than for a human player and leaves the base turn
 * counter untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Soccer_World_Cup.Components
{
public class CpuPlayer : Player
{
	public Pathway Pathway { get; set; }
	
	public int PathwayIndex { get; set; }
	
	public int PathwayDirection { get; set; }
	
	public bool IsRacing { get; set; }

	/// <summary>
	/// Heading in degrees, in the same units as Model.RotateY, that UpdateDriving steers toward;
	/// always computed from the player's position to a waypoint.
	/// </summary>
	private double _targetAngle;

	public CpuPlayer(Model model) : base(model)
	{
		this.Pathway = null;
		this.PathwayIndex = 0;
		this.IsRacing = false;
		// At 30 fps a random draw of 0.5 gives 6 + 0.5 * 0.2 = 6.1, so each CPU ends up with a
		// slightly different top speed.
		this.MaxSpeed = ((Stage.Enable60fps ? 3 : 6) + Common.Random.NextDouble() * (Stage.Enable60fps ? 0.1 : 0.2));
		this.CurrentTopSpeed = this.MaxSpeed;
		model.UseMipmaps = true;
	}
	
	public void SetPathway(Pathway pathway, int startIndex, int direction)
	{
		this.Pathway = pathway;
		this.PathwayIndex = startIndex;
		this.PathwayDirection = direction;
		
		this.X = this.Pathway[startIndex].X;
		this.Z = this.Pathway[startIndex].Z;
		
		// The first target is the neighbouring waypoint in the travel direction; no wrap-around is
		// applied here, so startIndex + direction must be a valid index.
		startIndex += direction;
			
		_targetAngle = Common.CalculateAngle(new Point(this.Pathway[startIndex].X, this.Pathway[startIndex].Z), new Point(this.X, this.Z));
	}
	
	public void AlterPathway(Pathway pathway, int startIndex)
	{
		this.Pathway = pathway;
		this.PathwayIndex = startIndex;
		
		// Keeps the current position and direction and aims straight at the given waypoint, which
		// also becomes the next one to reach.
		_targetAngle = Common.CalculateAngle(new Point(this.Pathway[startIndex].X, this.Pathway[startIndex].Z), new Point(this.X, this.Z));
	}

	public override void Update()
	{
		// If model is racing, then point model toward the next checkpoint
		this.UpdateDriving();

		base.Update();

		// Arrival is a box of ±30 on X and Z around the waypoint, checked only while moving
		// forward.
		if (this.Speed > 0 && this.X >= this.Pathway[this.PathwayIndex].X - 30 && this.X <= this.Pathway[this.PathwayIndex].X + 30
			&& this.Z >= this.Pathway[this.PathwayIndex].Z - 30 && this.Z <= this.Pathway[this.PathwayIndex].Z + 30)
		{
			this.PathwayIndex += this.PathwayDirection;
				
			// Wraps both ways so the pathway acts as a loop: with 12 waypoints, index 12 becomes 0
			// and -1 becomes 11.
			if (this.PathwayIndex >= this.Pathway.Count) 
			{
				this.PathwayIndex = 0;
			}
			else if (this.PathwayIndex < 0)
			{
				this.PathwayIndex = this.Pathway.Count - 1;
			}

			// Aims at a point up to 20 units off the waypoint on each axis; UpdateDriving replaces
			// this with the exact waypoint once the heading is within 10 degrees.
			_targetAngle = Common.CalculateAngle(new Point(this.Pathway[this.PathwayIndex].X + (20 - (Common.Random.NextDouble() * 40)), this.Pathway[this.PathwayIndex].Z + (20 - (Common.Random.NextDouble() * 40))), new Point(this.X, this.Z));
		}
		
		if (!Stage.EditMode) 
		{
			// Depth is clamped to 10000 so nearer models get a higher ZIndex: depth 300 gives
			// 19700, and anything past 10000 gets 10000.
			int renderingPosition = (int)this.Model.TransformedPosition.Z;
			
			if(renderingPosition > 10000)
			{
				renderingPosition = 10000;
			}
			
			Canvas.SetZIndex(this.Model, 20000 - renderingPosition);
		}
	}
	
	public override Vector3 AlterPosition(Vector3 translation)
	{
		// Subtracts the X translation where the base adds it, so at heading 90 a forward step
		// moves this player toward negative X.
		return new Vector3(this.X - translation.X, this.Y + translation.Y, this.Z + translation.Z);	
	}

	/// <summary>
	/// At 30 fps with Acceleration 0.02, turning at Speed 6 and MaxSpeed 6 costs 0.02 * (1 + 1) =
	/// 0.04; the turn step is between 7 and 8 degrees, halved at 60 fps. The base is not called, so
	/// IsEnabled and the turn counter play no part.
	/// </summary>
	public override void Left()
	{
		// Cpu penalty
		this.Speed -= this.Acceleration * (1 + (this.Speed / this.MaxSpeed));
		
		this.Model.RotateY -= (Stage.Enable60fps ? 4 : 8) - Common.Random.NextDouble();
	}

	public override void Right()
	{
		// Cpu penalty
		this.Speed -= this.Acceleration * (1 + (this.Speed / this.MaxSpeed));
		
		this.Model.RotateY += (Stage.Enable60fps ? 4 : 8) - Common.Random.NextDouble();
	}
		
	private void UpdateDriving()
	{
		if (this.IsRacing && this.Pathway != null)
		{
			double angleDifference = 0;
			
			// A positive difference turns right (raising RotateY) and a negative one turns left;
			// within ±10 degrees the heading snaps to the target.
			if (this.Model.RotateY != _targetAngle)
			{
				angleDifference = Common.CalculateDifferenceBetweenAngles(this.Model.RotateY, _targetAngle);
			}
			
			if (angleDifference > 10)
			{
				this.Right();
				this.Forward();
			}
			else if (angleDifference < -10)
			{
				this.Left();
				this.Forward();
			}
			else
			{
				this.Model.RotateY = _targetAngle;
				this.Forward();
				
				// While on course the target is refreshed every tick from the current position to
				// the exact waypoint, dropping the jitter chosen on arrival.
				_targetAngle = Common.CalculateAngle(new Point(this.Pathway[this.PathwayIndex].X, this.Pathway[this.PathwayIndex].Z), new Point(this.X, this.Z));
			}
		}
	}


}
}
