/*
 * Holds the movement and race state shared by human and computer players, with position stored
 * directly on the Model. Input calls Forward, Reverse, Left, Right and ForwardReleased to change
 * speed and heading. Once per tick Update turns speed and heading into a step, offers it to
 * CanPlayerMove listeners, applies it unless cancelled, moves the follow camera and advances the
 * lap timer. For non-CPU players the step follows a lagging angle that trails the model's
 * rotation, giving a swing-out through turns. UpdateDistance folds lap, checkpoint and distance
 * into one ranking number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;



namespace Soccer_World_Cup.Components
{
public class Player
{

	public int Index { get; set; }
	public string DisplayName { get; set; }
	public Model Model { get; set; }
	/// <summary>
	/// X, Y and Z read and write the Model directly, so Model must be set before any of them are
	/// used.
	/// </summary>
	public double X { get { return Model.X; }  set { Model.X = value; } }
	public double Y { get { return Model.Y; }  set { Model.Y = value; } }
	public double Z { get { return Model.Z; }  set { Model.Z = value; } }
	public double Speed { get; set; }
	public double ShuntSpeed { get; set; }
	public double MaxSpeed { get; set; }
	public double CurrentTopSpeed { get; set; }
	public double Acceleration { get; set; }
	public Vector3 BackLeft { get; set; }
	public Vector3 BackRight { get; set; }
	public Vector3 FrontLeft { get; set; }
	public Vector3 FrontRight { get; set; }

	public bool CameraTracking { get; set; }

	public List<int> MatchedIDs { get; set; }

	public Model ModelUnder { get; set; }
    public int LapNumber { get; set; }
	public List<int> LapTimes { get; set; }
	public int DistanceValue { get; set; }
	public int Points { get; set; }
	public bool AllowSpeedIncreases { get; set; }
	public bool IsEnabled { get; set; }
	public Dictionary<int, int> FastestLaps { get; set; }
	
	public event GameVisualEventHandler CanPlayerMove;
	

	public Player(Model model)
	{
		this.DisplayName = string.Empty;
		this.Index = 0;
		
		this.Model = model;
		this.MaxSpeed = Stage.Enable60fps ? 4 : 8.5;
		this.CurrentTopSpeed = this.MaxSpeed;
		this.Acceleration = Stage.Enable60fps ? 0.01 : 0.02;
		this.CameraTracking = false;
		this.BackLeft = new Vector3();
		this.BackRight = new Vector3();
		this.FrontLeft = new Vector3();
		this.FrontRight = new Vector3();
		this.MatchedIDs = new List<int>();
		this.LapTimes = new List<int>();
		this.FastestLaps = new Dictionary<int, int>();
		// Reset runs after the lists exist because it clears them; Points is set afterwards
		// because Reset leaves it alone, so points carry over from race to race.
		this.Reset();
		this.Points = 0;
	}
	
	/// <summary>
	/// Clears per-race state only; Points, FastestLaps, the turning tick counters and the last turn
	/// direction are untouched.
	/// </summary>
	public virtual void Reset()
	{
		this.MatchedIDs.Clear();
		this.LapTimes.Clear();
		this.LapNumber = 0;
		this.Speed = 0;
		this.ShuntSpeed = 0;
		this.ModelUnder = null;
		this.DistanceValue = 0;
		this.AllowSpeedIncreases = true;
		this.IsEnabled = true;

		_turnCounter = 0;
		_currentAngle = 0;
	}
	
	public void UpdateDistance(Model modelUnderPlayer)
	{
		int distance = 0;
		
		if (modelUnderPlayer.CheckPoint != null)
		{
			// Lap 2, checkpoint 3 and 250 units from that checkpoint give 2,000,000 + 30,000 - 250
			// = 2,029,750; a higher value means further along while the distance stays under
			// 10,000. A model with no checkpoint gives 0.
			distance = (LapNumber * 1000000) + (modelUnderPlayer.CheckPoint.Index * 10000);
			distance -= (int)(Common.GetDistanceBetweenPoints(this.X, this.Z, modelUnderPlayer.CheckPoint.X, modelUnderPlayer.CheckPoint.Z));
		}

		this.DistanceValue = distance;
		this.ModelUnder = modelUnderPlayer;
	}
	
	public void SetPathway(Pathway pathway, int startIndex)
	{
		// Only places the player on the waypoint; the heading is left as it was.
		this.X = pathway[startIndex].X;
		this.Z = pathway[startIndex].Z;
	}

	public virtual Vector3 AlterPosition(Vector3 translation)
	{
		return new Vector3(this.X + translation.X, this.Y + translation.Y, this.Z + translation.Z);
	}
	
	/// <summary>
	/// Jumps Speed * 20 along the model's rotation, skipping the lagging angle and the
	/// CanPlayerMove check, so no listener can cancel it.
	/// </summary>
	public virtual void Shunt()
	{
		Vector3 translation = new Vector3();

		translation.Z = this.Speed * 20;
		
		Matrix3D m = MatrixUtility.CreateRotationY(MathHelper.ToRadians(this.Model.RotateY));
		translation = MatrixUtility.ApplyMatrixToVector(translation, m);

		Vector3 newPosition = AlterPosition(translation);

		this.X = newPosition.X;
		this.Y = newPosition.Y;
		this.Z = newPosition.Z;
	}
	
	public virtual void Update()
	{
		if (!this.IsEnabled) return;

		double distancePerSpeed = 5d;
		double rotationY = this.Model.RotateY;

		Vector3 translation = new Vector3();

		if (!(this is CpuPlayer))
		{
			// The lagging angle chases RotateY: when they are more than 0.5 degrees apart it steps
			// 0.7 plus a bonus in the last turn direction, so at 30 fps a 10-degree gap gives 0.7
			// + 0.4 = 1.1. Otherwise it snaps to RotateY.
			double differenceBetweenAngles = Math.Abs(Common.CalculateDifferenceBetweenAngles(_currentAngle, this.Model.RotateY));
			
			if (differenceBetweenAngles > 0.5)
			{
				double bonus = differenceBetweenAngles * (Stage.Enable60fps ? 0.01 : 0.04);
					
				if (_incAngle)
				{
					_currentAngle = Common.NormalizeAngle(_currentAngle + 0.7 + bonus);
				}
				else
				{
					_currentAngle = Common.NormalizeAngle(_currentAngle - (0.7 + bonus));
				}
			}
			else
			{
				_currentAngle = this.Model.RotateY;
			}
			
			

			// Movement uses the lagging angle, while the camera below uses RotateY.
			rotationY = _currentAngle;

			// Left is checked first, so it wins when both counters are high; each Left or Right
			// call adds 2 (capped at 10) and each Update removes 1, so held input keeps the count
			// rising.
			if (_ticksTurningLeft > 8)
			{
				this.Model.Face.ShowVersion(2);
			}
			else if (_ticksTurningLeft > 3)
			{
				this.Model.Face.ShowVersion(1);
			}
			else if (_ticksTurningRight > 8)
			{
				this.Model.Face.ShowVersion(9);
			}
			else if (_ticksTurningRight > 3)
			{
				this.Model.Face.ShowVersion(8);
			}
			else
			{
				this.Model.Face.ShowVersion(0);
			}
			
			// Slow down the shake
			_ticksTurningLeft--;
			
			if (_ticksTurningLeft < 0)
			{
				_ticksTurningLeft = 0;
			}

			_ticksTurningRight--;
			
			if (_ticksTurningRight < 0)
			{
				_ticksTurningRight = 0;
			}

		}
		
		// Each tick moves Speed * 5 along the current heading.
		translation.Z = this.Speed * distancePerSpeed;
		
		// At heading 90 a speed of 2 becomes a step of (10, 0, 0); CpuPlayer mirrors X in
		// AlterPosition.
		Matrix3D m = MatrixUtility.CreateRotationY(MathHelper.ToRadians(rotationY));
		translation = MatrixUtility.ApplyMatrixToVector(translation, m);

		// Corners of a 100 by 100 square centred on the player, turned with this tick's heading
		// and relative to the player rather than world positions; they are set before
		// CanPlayerMove fires.
		this.BackLeft = MatrixUtility.ApplyMatrixToVector(new Vector3(-50, 0, -50), m);
		this.BackRight = MatrixUtility.ApplyMatrixToVector(new Vector3(50, 0, -50), m);
		this.FrontLeft = MatrixUtility.ApplyMatrixToVector(new Vector3(-50, 0, 50), m);
		this.FrontRight = MatrixUtility.ApplyMatrixToVector(new Vector3(50, 0, 50), m);

		GameVisualEventArgs e = new GameVisualEventArgs();
		e.NewPosition = AlterPosition(translation);

		// Listeners may cancel the move or replace NewPosition; ForceStop only zeroes speed when
		// Cancel is also set.
		if (this.CanPlayerMove != null) this.CanPlayerMove(this, e);
	
		if (!e.Cancel)
		{
			this.X = e.NewPosition.X;
			this.Y = e.NewPosition.Y;
			this.Z = e.NewPosition.Z;
		}
		else if (e.ForceStop)
		{
			this.Speed = 0;
		}

		if (this.CameraTracking && !Stage.EditMode)
		{
			// The camera sits 280 units behind along RotateY and 80 units up, pitched 7 degrees.
			translation.X = 0;
			translation.Y = 0;
			translation.Z = -280;
			
			m = MatrixUtility.CreateRotationY(MathHelper.ToRadians(this.Model.RotateY));
			translation = MatrixUtility.ApplyMatrixToVector(translation, m);

			Stage.Camera.Translation.X = this.X + translation.X;
			Stage.Camera.Translation.Y = this.Y + 80;
			Stage.Camera.Translation.Z = this.Z + translation.Z;
			Stage.Camera.Rotation.X = 7;
			Stage.Camera.Rotation.Y = this.Model.RotateY;
			Stage.Camera.Rotation.Z = 0;
			Stage.Camera.SetPosition();
		}

		// Coasting: speed falls by Acceleration * 3 per tick toward 0. _accelerating stays true
		// after a Forward or Reverse call until ForwardReleased clears it.
		if(!_accelerating)
		{
			this.SlowDown(0.25, 0);
		}

		this.UpdateLapTime();
	}
	
	public virtual void UpdateLapTime()
	{
		if (!this.IsEnabled) return;
		
		// Lap 0 shares the first slot with lap 1. When the list is short it gains one zero entry
		// and that tick is not counted, so a jump of several laps takes one tick per missing
		// entry.
		int currentLapIndex = this.LapNumber;
		if (currentLapIndex == 0)
		{
			currentLapIndex = 1;
		}
		
		if (this.LapTimes.Count < currentLapIndex)
		{
			this.LapTimes.Add(0);
			return;
		}

		// A 30 fps tick adds 2 and a 60 fps tick adds 1.
		this.LapTimes[currentLapIndex - 1] = this.LapTimes[currentLapIndex - 1] + (Stage.Enable60fps ? 1 : 2);
	}
	
	public virtual void DrivingOnSurface(HitTestResultType surfaceHit, int pointsHit)
	{
		// On grass the speed floor drops as more points are on grass: with MaxSpeed 8.5, 1 point
		// gives 8.5 * 0.75 = 6.375 and 4 points give 8.5 * 0.15 = 1.275.
		switch (surfaceHit)
		{
			case HitTestResultType.Grass:
				// Slow down the model
				this.SlowDown(pointsHit, this.MaxSpeed * (0.15 + ((4 - pointsHit) * 0.2)));
				break;
		}
	}

	private bool _accelerating = false;
	
	private int _turnCounter = 0; // Used to give the turning more resitance the longer you are turning.
	
	/// <summary>
	/// Each call removes Acceleration * 3 and never goes below minSpeed; at or below minSpeed
	/// nothing changes, so a reversing player is not pulled toward 0.
	/// </summary>
	public virtual void SlowDown(double rate, double minSpeed)
	{
		if (this.Speed > minSpeed) 
		{
			this.Speed -= this.Acceleration * 3;
			if (this.Speed < minSpeed) this.Speed = minSpeed;
		}
	}

	public virtual void ForwardReleased()
	{
		_accelerating = false;
	}
	
	public virtual void Forward()
	{
		if (!this.IsEnabled) return;

		if (this.AllowSpeedIncreases)
		{
			_accelerating = true;
			
			// Out of reverse, speed climbs by Acceleration * 4; going forward it climbs by * 1.5
			// (0.03 per call at 30 fps) and is clamped at CurrentTopSpeed. Above that, for example
			// after CurrentTopSpeed is lowered, it drops by Acceleration * 4 per call with no
			// clamp.
			if (this.Speed < this.CurrentTopSpeed)
			{
				if (this.Speed < 0)
				{
					this.Speed += this.Acceleration * 4;
				}
				else
				{
					this.Speed += this.Acceleration * 1.5;
				}

				if (this.Speed > this.CurrentTopSpeed) this.Speed = this.CurrentTopSpeed;
			}
			else if (this.Speed > this.CurrentTopSpeed)
			{
				this.Speed -= this.Acceleration * 4;
			}
		}
	}

	public virtual void Reverse()
	{
		if (!this.IsEnabled) return;

		if (this.AllowSpeedIncreases)
		{
			_accelerating = true;
			
			// Reverse is capped at a quarter of top speed, -2.125 at 30 fps with top speed 8.5,
			// and is approached in steps of Acceleration * 8.
			if (this.Speed > -this.CurrentTopSpeed * 0.25)
			{
				this.Speed -= this.Acceleration * 8;

				if (this.Speed < -this.CurrentTopSpeed * 0.25) this.Speed = -this.CurrentTopSpeed * 0.25;
			}
		}
	}
	
	private bool _incAngle = false; // Used for the swing-out.

	public virtual void Left()
	{
		if (!this.IsEnabled) return;

		// Turning needs movement, forward or backward; at zero speed the heading does not change.
		if (this.Speed != 0)
		{
			// The drag grows with _turnCounter, up to its cap of 5 at 30 fps and 10 at 60 fps.
			this.Speed -= this.Acceleration * (_turnCounter / 10d * 1.2);
			
			this.Model.RotateY -= (Stage.Enable60fps ? 1 : 2);
			
			// When the last turn was to the right, the lagging angle jumps to the new heading, so
			// the swing-out restarts from the reversal instead of sweeping back.
			if (_incAngle)
			{
				_currentAngle = this.Model.RotateY;
			}
			
			_incAngle = false;
			
			// Hard turning
			_turnCounter++;
			
			if (_turnCounter > (Stage.Enable60fps ? 10 : 5)) _turnCounter = (Stage.Enable60fps ? 10 : 5);
			
			_ticksTurningLeft += 2;
			
			if(_ticksTurningLeft > 10)
			{
				_ticksTurningLeft = 10;
			}
		}
		
	}
	
	public virtual void Right()
	{
		if (!this.IsEnabled) return;

		if (this.Speed != 0)
		{
			this.Speed -= this.Acceleration * (_turnCounter / 10d * 1.2);

			this.Model.RotateY += (Stage.Enable60fps ? 1 : 2);
			
			if (!_incAngle)
			{
				_currentAngle = this.Model.RotateY;
			}
			
			_incAngle = true;
			
			// Hard turning
			_turnCounter++;
			
			if (_turnCounter > (Stage.Enable60fps ? 10 : 5)) _turnCounter = (Stage.Enable60fps ? 10 : 5);
			
			_ticksTurningRight += 2;
			
			if(_ticksTurningRight > 10)
			{
				_ticksTurningRight = 10;
			}
		}
	}
	
	/// <summary>
	/// Resets the turn drag, so the next Left or Right costs no speed.
	/// </summary>
	public virtual void NoAngleChange()
	{
		_turnCounter = 0;
	}

	// Animation and deformation stuff
	
	private int _ticksTurningLeft = 0;
	private int _ticksTurningRight = 0;
	
	/// <summary>
	/// Heading used for movement in Update for non-CPU players; it trails Model.RotateY.
	/// </summary>
	private double _currentAngle = 0;
	
}
}
