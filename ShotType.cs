/// <summary>How BallController.LaunchBall sends the ball.</summary>
internal enum ShotType { tm = 0, Normal = 0, to = 1, Topspin = 1, tp = 2, Serve = 2, tr = 3, Toss = 3 }
