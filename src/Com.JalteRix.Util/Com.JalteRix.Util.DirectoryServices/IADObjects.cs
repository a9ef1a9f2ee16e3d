namespace Com.JalteRix.Util.DirectoryServices
{
  /// <summary>
  /// Represents a AD Object.
  /// </summary>
  public interface IADObject
  {
    string AdsPath { get; }
    string Path { get; }
    string Name { get; }
    ADCategory Category { get; }
    bool HasChildren { get; }
    ADObject Parent { get; }
    string Domain { get; }
    bool IsADObject { get; }
  }

  public interface ISAMAccount
  {
    string SAMAccountName { get; }
  }

  /// <summary>
  /// Security Identifier (SID) of a Directory Entry.
  /// </summary>
  public interface ISid
  {
    string SID { get; }
  }

  /// <summary>
  /// Represents a AD Computer Object.
  /// </summary>
  public interface IComputer : IADObject, ISid, ISAMAccount
  {
    /// <summary>
    /// The DNS host name of the computer in AD.
    /// </summary>
    string DNSHostName { get; }
  }

  /// <summary>
  /// Represents a AD User Object.
  /// </summary>
  public interface IUser : IADObject, ISid, ISAMAccount
  {
    /// <summary>
    /// The last name of the user.
    /// </summary>
    string LastName { get; }

    /// <summary>
    /// The first name of the user.
    /// </summary>
    string FirstName { get; }
  }

  /// <summary>
  /// Represents a AD Group Object.
  /// </summary>
  public interface IGroup : IADObject, ISid, ISAMAccount
  {
  }

  /// <summary>
  /// Represents a AD Organizational Unit.
  /// </summary>
  public interface IOU : IADObject
  {
  }

  /// <summary>
  /// Represents a AD Print Queue.
  /// </summary>
  public interface IPrintQueue : IADObject
  {
  }
}
