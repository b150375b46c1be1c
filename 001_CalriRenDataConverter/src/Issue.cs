using System.Collections.Generic;

namespace CalriRen.DataConverter
{
    /// <summary>
    /// One problem described in text; a client, protocol or frequency pair can hold several of
    /// these beside its single main Issue string.
    /// </summary>
    public class Issue
    {
        /// <summary>
        /// Starts empty rather than null, so an Issue created without text can still be read as a
        /// string.
        /// </summary>
        public string Text { get; set; } = string.Empty;
        public Issue() : base()
        {

        }
    }

    /// <summary>
    /// Represents a issue found on a client
    /// </summary>
    public class ClientIssue
    {
        /// <summary>
        /// Name of the client
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Patient number of the client if there is one
        /// </summary>
        public string PatientNumber { get; set; } = string.Empty;

        /// <summary>
        /// The issue that either couldn't be repaired or was too sever to try
        /// </summary>
        public string Issue { get; set; } = string.Empty;

        /// <summary>
        /// A list off all the issues the client has
        /// </summary>

        public List<Issue> Issues { get; set; } = new List<Issue>();

        /// <summary>
        /// A list of all the issues with the clients protocols.
        /// </summary>
        public List<ClientProtocolIssue> ClientProtocolIssues { get; set; } = new List<ClientProtocolIssue>();


        /// <summary>
        /// A list of all the issues with the clients notes
        /// </summary>
        public List<ClientNoteIssue> NoteIssues { get; set; } = new List<ClientNoteIssue>();

    }

    /// <summary>
    /// Represents the issues for a client protocol
    /// </summary>
    public class ClientProtocolIssue
    {
        /// <summary>
        /// Name of the protocol
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// protocol Sequence number
        /// </summary>
        public int SequenceNumber { get; set; } = -1;

        /// <summary>
        /// Issue found with the protocol that can't be repaired or is too severe.
        /// </summary>
        public string Issue { get; set; } = string.Empty;

        /// <summary>
        /// A list of all the other issues with the protocol
        /// </summary>
        public List<Issue> Issues { get; set; } = new List<Issue>();

        /// <summary>
        /// A list of all the issues found with the frequency paris for the client
        /// </summary>
        public List<ClientFrequencyPairIssue> ClientFrequencyPairIssues { get; set; } = new List<ClientFrequencyPairIssue>();

    }

    /// <summary>
    /// Represents a issue found with a client protocols frequency pairing
    /// </summary>
    public class ClientFrequencyPairIssue
    {
        /// <summary>
        /// The frequency pair's order number
        /// </summary>
        public int SequenceNumber { get; set; } = -1;

        /// <summary>
        /// Issue found with the protocol that can't be repaired or is too severe.
        /// </summary>
        public string Issue { get; set; } = string.Empty;

        /// <summary>
        /// A list of all the other issues with the frequency pair
        /// </summary>
        public List<Issue> Issues { get; set; } = new List<Issue>();
    }

    /// <summary>
    /// Problem found in one of a client's notes. Unlike the other issue types, it carries only
    /// text, with no sequence number or nested list of issues.
    /// </summary>
    public class ClientNoteIssue
    {
        /// <summary>
        /// Starts empty rather than null, matching the other issue types.
        /// </summary>
        public string Text { get; set; } = string.Empty;
    }
}
