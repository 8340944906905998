local M = {}

function M.GetBoxConfig()
    return {
        { id = 1, score = 3000 },
        { id = 2, score = 6000 },
        { id = 3, score = 10000 },
    }
end

function M.GetNewbieConfig()
    return {
        { id = 1, type = 1, board = {}, blocks = {}, start = 0, stop = 0, score = 0 },
        { id = 2, type = 3, board = {}, blocks = {}, start = 0, stop = 0, score = 0 },
        { id = 3, type = 2, board = {}, blocks = {}, start = 0, stop = 0, score = 0 },
    }
end

return M
