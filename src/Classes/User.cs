/*
 * Plain data holder for a user account, covering identity, credentials, role and job details, a
 * second user reference and three flags.
 */
using System;
using System.Web;


namespace ElreDor.Classes
{
	public class User
	{
		public long UserId { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Email { get; set; }

        public string role { get; set; }
        public string Position { get; set; }
		/// <summary>
		/// Manager identity is held as a string, unlike the numeric UserId.
		/// </summary>
		public string ManagerId { get; set; }
        public string Manager { get; set; }
		public string Preferred_name { get; set; }
        /// <summary>
        /// Both dates are strings, so no date format is enforced here.
        /// </summary>
        public string HiringDate { get; set; }
        public string lastPromotionDate { get; set; }
        public string Location { get; set; }

		public int OtherUser { get; set; }
		public string OtherUserName { get; set; }

		public bool Exception { get; set; }
		public bool HasSecurityAnswer { get; set; }
		public bool HasSalt { get; set; }
	}
}
