/*
 * A success or failure outcome with a message, plus a generic variant that carries data.
 */
namespace music_player.Model
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class Result
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; } = "";

        public static Result Fail(string message)
        {
            return new Result { IsSuccess = false, Message = message };
        }

        public static Result Success(string? message)
        {
            // A null message becomes "Success".
            return new Result { IsSuccess = true, Message = message ?? "Success" };
        }
    }

    /// <summary>
    /// 带数据的操作结果
    /// </summary>
    public class Result<T> : Result
    {
        public T? Data { get; set; }

        /// <summary>
        /// Hides the base Fail, so Result&lt;T&gt;.Fail returns a typed result whose Data stays
        /// default.
        /// </summary>
        public new static Result<T> Fail(string message)
        {
            return new Result<T> { IsSuccess = false, Message = message };
        }

        /// <summary>
        /// The message is always "Success" here.
        /// </summary>
        public static Result<T> Success(T data)
        {
            return new Result<T> { IsSuccess = true, Message = "Success", Data = data };
        }
    }
}
