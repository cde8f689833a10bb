/*
 * Wraps Unity's Social API. Start authenticates once, and the result is passed to
 * onSocialAuthentication. Leaderboard and achievement views, score reports and achievement
 * progress all do nothing unless the local user is authenticated. Leaderboard and achievement ids
 * are built from bundleIdentifier with a suffix. Facebook and Twitter pages open from configured
 * names.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public enum SocialAchievementID
{
    LevelCompleted,
    HighScore,
	
}

public class SocialController : MonoBehaviour {
	
	public delegate void SocialAuthenticationHandler(bool isAuthenticated);
		
    // Events
        public event SocialAuthenticationHandler onSocialAuthentication;
	
	
	// Bundle identifier, will be used for achievements and leaderboard ids.
		public string bundleIdentifier;
	
	// Facebook group name.
		public string facebookGroup;
	
	// Twitter ID
		public string twitterID;

		// Use this for initialization
		void Start () {
			// Skips the login prompt when a user is already authenticated.
			if (!isUserAuthenticated()){
			        Social.localUser.Authenticate( ProcessAuthentication );
			}
		}
	
		public bool isUserAuthenticated(){
			return Social.localUser.authenticated;
		}
	public void showLeaderboard(){
		if(isUserAuthenticated()){
			Social.ShowLeaderboardUI();
		}
	}
		
		public void showAchievements(){
			if (isUserAuthenticated()){
			    Social.ShowAchievementsUI();
			}
		}
	public void recordScore(int score){
		if (isUserAuthenticated()){
	        // The leaderboard id is bundleIdentifier plus ".score", so "a.b" becomes "a.b.score".
	        // The result is only logged.
	        Social.ReportScore(score, string.Format("{0}.score",bundleIdentifier), success => { 
						Debug.Log(string.Format("score {0} reported {1}", score, success? "successfully":"unsuccessfully"));
			});
		}
	}
	
	/// <summary>
	/// Social.ReportProgress treats progress as a percentage, so 100 means complete, which is the
	/// value missionComplete passes.
	/// </summary>
	public void recordAchievement(SocialAchievementID achievement, float progress){
		if (isUserAuthenticated()){
			Social.ReportProgress(achievementIDtoString(achievement), progress, success => {
				Debug.Log(string.Format("Achievement {0} recorded {1}", achievement, success? "successfully":"unsuccessfully"));
			});
		}
	}
	
	public void missionComplete(SocialAchievementID missionType){
		recordAchievement(missionType, 100.0f);
	}
	
	private string achievementIDtoString(SocialAchievementID id){
		// Any id not handled below yields an empty string.
		string ret = string.Empty;
		switch(id){
		case SocialAchievementID.LevelCompleted:
			ret =  string.Format("{0}.levelcompleted",bundleIdentifier);
			break;
		case SocialAchievementID.HighScore:
			ret =  string.Format("{0}.highscore",bundleIdentifier);
			break;
		}
		return ret;
	}
		
		// Callback for processing authentication
    private void ProcessAuthentication (bool success) {
			if (success){
				// On success, Game Center is told to show its own banner when achievements
				// complete.
				UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
			}
			// Listeners are optional, so the event is raised only when at least one is attached.
			if (onSocialAuthentication!=null){
				onSocialAuthentication(success);
			} 
    }
	
	
	public void openFacebook(){
		Application.OpenURL(string.Format("https://facebook.com/{0}",facebookGroup));
	}
	
	public void openTwitter(){
		Application.OpenURL(string.Format("https://twitter.com/{0}",twitterID));
	}
	
}
