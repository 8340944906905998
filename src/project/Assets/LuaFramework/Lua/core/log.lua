local M = {}

function M.debug(msg)
    print("[lua] " .. msg)
end

return M
