// Lets the tests reach the internal classes (SceneMgr, FollowTarget, ...).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
