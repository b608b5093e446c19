/*
 * Carries a user's first and last name as one immutable record with value-based equality.
 */
namespace Lordetro.Em2s.Application.Foundation.UserManagement;

public record UserInformation(string FirstName, string LastName);
