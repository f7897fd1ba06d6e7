namespace VeltaLio.Device.Sys
{
    /// <summary>
    /// Provides access to information related to users of the device.
    /// </summary>
    public interface IUser
    {
        /// <summary>
        /// Gets the user's id.
        /// </summary>
        /// <value>User's ID</value>
        string Id { get; }

        /// <summary>
        /// Gets the user's account.
        /// </summary>
        /// <value>User's account name.</value>
        string Account { get; }

        /// <summary>
        /// Gets the user's domain name.
        /// </summary>
        /// <value>User's domain name.</value>
        string Domain { get; }

        /// <summary>
        /// Gets the user's full name.
        /// </summary>
        /// <value>User's full name.</value>
        string FullName { get; }

        /// <summary>
        /// Gets the user's first name.
        /// </summary>
        /// <value>User's first name.</value>
        string FirstName { get; }

        /// <summary>
        /// Gets the user's last name.
        /// </summary>
        /// <value>User's last name.</value>
        string LastName { get; }

        /// <summary>
        /// Gets the user's email address.
        /// </summary>
        /// <value>User's email address.</value>
        string Email { get; }

        /// <summary>
        /// Gets the user's phone number.
        /// </summary>
        /// <value>User's phone number.</value>
        string Phone { get; }
    }
}
